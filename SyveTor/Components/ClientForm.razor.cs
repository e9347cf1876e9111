/*
 * Renders an edit form for a single client record fetched through ClientService, and shows a
 * loading placeholder until an EditContext exists. Each time parameters are set, the DTO for Id is
 * fetched again and wrapped in a fresh EditContext, so modification state starts over. The text
 * box writes straight into the DTO's Name, which data annotation validation checks. Saving goes
 * through Submit, either from the form's own button after a valid submit or from other code, since
 * Submit is public. Errors from loading or saving are shown as toast messages instead of being
 * thrown.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SyveTor.Shared.Enums;
using SyveTor.Shared.TransferObjects;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Components.Shared;
using SyveTor.Services;



namespace SyveTor.Components
{
    public class ClientForm : ComponentBase
    {
        /// <summary>
        /// DTO under edit, bound by the form fields and handed to SaveEditDto; null until the first
        /// successful load.
        /// </summary>
        private EditClientDto _value;

        [Parameter] public int Id { get; set; }

        [Parameter] public bool ShowButtons { get; set; } = true;
        [Parameter] public bool Enabled { get; set; } = true;
    
        [Inject] ToastService Toaster { get; set; }
        [Inject] ClientService Service { get; set; }

        /// <summary>
        /// Stays null until a load succeeds, and BuildRenderTree shows Loading while it is null.
        /// </summary>
        public EditContext Ctx { get; private set; }

        protected override async Task OnParametersSetAsync()
        {
            // Runs on every parameter update, not just the first, so any parameter change reloads
            // the DTO and replaces unsaved edits.
            await LoadValue(Id);
            await base.OnParametersSetAsync();
        }

        private async Task LoadValue(int id)
        {
            try
            {
                _value = await Service.CreateEditDto(Id);
                // A new EditContext per load means IsModified starts false and earlier validation
                // messages are dropped.
                Ctx = new(_value);
            }
            catch (Exception ex)
            {
                // On failure Ctx keeps its previous value; on the first load it stays null, so the
                // loading placeholder remains.
                Toaster.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Returns the saved DTO's Id on success and 0 when saving throws, so a caller can treat 0
        /// as failure.
        /// </summary>
        public async Task<int> Submit()
        {
            try
            {
                await Service.SaveEditDto(Id, _value);
                // Clearing the modified state disables the Save button again until the next edit,
                // because its Enabled requires IsModified.
                Ctx.MarkAsUnmodified();
                Toaster.ShowInfo("Mandant erfolgreich gespeichert.");
                return _value.Id;
            }
            catch (Exception ex)
            {
                Toaster.ShowError(ex.Message);
            }

            return 0;

        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Ctx != null)
            {
                builder.OpenComponent<EditForm>(0);
                builder.AddComponentParameter(1, "EditContext", Ctx);
                // EditForm validates before invoking this callback, so the button path reaches
                // Submit only when all annotations pass.
                builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
                builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(formContext => formBuilder =>
                {
                    formBuilder.OpenComponent<DataAnnotationsValidator>(4);
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<DxFormLayout>(6);
                    formBuilder.AddComponentParameter(7, "CaptionPosition", CaptionPosition.Horizontal);
                    formBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(layoutBuilder =>
                    {
                        layoutBuilder.OpenComponent<DxFormLayoutItem>(9);
                        layoutBuilder.AddComponentParameter(10, "Caption", "Name");
                        layoutBuilder.AddComponentParameter(11, "ColSpanMd", 7);
                        layoutBuilder.AddAttribute(12, "Template", (RenderFragment<object>)(context => itemBuilder =>
                        {
                            itemBuilder.OpenComponent<DxTextBox>(13);
                            itemBuilder.AddComponentParameter(14, "Enabled", Enabled);
                            itemBuilder.AddComponentParameter(15, "Text", _value.Name);
                            itemBuilder.AddComponentParameter(16, "TextChanged", EventCallback.Factory.Create<string>(this, text => _value.Name = text));
                            // The expression gives the text box a field identifier, so edits
                            // notify Ctx and mark Name as modified; ValidationMessage below uses
                            // the same expression to find Name's messages.
                            itemBuilder.AddComponentParameter(17, "TextExpression", (Expression<Func<string>>)(() => _value.Name));
                            itemBuilder.CloseComponent();

                            itemBuilder.OpenComponent<ValidationMessage<string>>(19);
                            itemBuilder.AddComponentParameter(20, "For", (Expression<Func<string>>)(() => _value.Name));
                            itemBuilder.CloseComponent();
                        }));
                        layoutBuilder.CloseComponent();

                        if (ShowButtons)
                        {
                            layoutBuilder.OpenComponent<DxFormLayoutItem>(21);
                            layoutBuilder.AddComponentParameter(22, "ColSpanMd", 12);
                            layoutBuilder.AddAttribute(23, "Template", (RenderFragment<object>)(formLayoutContext => buttonBuilder =>
                            {
                                buttonBuilder.OpenElement(24, "div");
                                buttonBuilder.AddAttribute(25, "class", "text-right");
                                buttonBuilder.OpenComponent<DxButton>(26);
                                // Validate runs the validators on each render of this item, so
                                // field messages can appear before any submit; the button is
                                // enabled only when something changed and every rule passes.
                                buttonBuilder.AddComponentParameter(27, "Enabled", Ctx.IsModified() && Ctx.Validate());
                                buttonBuilder.AddComponentParameter(28, "RenderStyle", ButtonRenderStyle.Primary);
                                // Clicking submits the enclosing EditForm, which then calls
                                // OnValidSubmit; there is no click handler on the button itself.
                                buttonBuilder.AddComponentParameter(29, "SubmitFormOnClick", true);
                                buttonBuilder.AddComponentParameter(30, "Text", "Speichern");
                                buttonBuilder.CloseComponent();
                                buttonBuilder.CloseElement();
                            }));
                            layoutBuilder.CloseComponent();
                        }
                    }));
                    formBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<Loading>(31);
            builder.CloseComponent();
        }
    }
}
