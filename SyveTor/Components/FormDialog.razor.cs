/*
 * Reusable popup that frames a caller's form: an optional title header, the caller's ChildContent
 * as the body, and a footer with Save and Close buttons. Visibility lives in ShowModal, set by
 * Show and Hide and cleared after either close path has notified the parent. The Save button
 * submits the HTML form whose id the caller passes in FormId, so saving is handled by that form.
 * ModalOk is public so a parent can report success with true and close the popup; Close reports
 * false.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SyveTor.Components
{
    public class FormDialog : ComponentBase
    {
        private bool ShowModal { get; set; }
        private bool ShowSaveBtn { get; set; }

        [Parameter] public EventCallback<bool> OnClose { get; set; }
        /// <summary>
        /// If this is null, empty or whitespace, no header markup is rendered at all.
        /// </summary>
        [Parameter] public string Title { get; set; } = null!;
        [Parameter] public RenderFragment ChildContent { get; set; } = null!;
        [Parameter] public string CssClass { get; set; } = null!;
        /// <summary>
        /// Passed to the Save button as the form attribute, so the button can submit a form that
        /// sits elsewhere in the page.
        /// </summary>
        [Parameter] public string FormId { get; set; } = null!;

        protected async Task ModalCancel()
        {
            await OnClose.InvokeAsync(false);
            ShowModal = false;
        }

        /// <summary>
        /// No button here calls this; the parent calls it, typically after its form was submitted,
        /// to report true through OnClose.
        /// </summary>
        public async Task ModalOk()
        {
            await OnClose.InvokeAsync(true);
            ShowModal = false;
        }

        /// <summary>
        /// Save is shown by default; passing false leaves only the Close button, for example for
        /// read-only content.
        /// </summary>
        public void Show(bool showSaveBtn = true)
        {
            ShowSaveBtn = showSaveBtn;
            ShowModal = true;
        }

        /// <summary>
        /// Hides the popup without calling OnClose, unlike the two close paths above.
        /// </summary>
        public void Hide()
        {
            ShowModal = false;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DxPopup>(0);
            builder.AddComponentParameter(1, "ShowFooter", true);
            builder.AddComponentParameter(2, "CloseOnOutsideClick", false);
            builder.AddComponentParameter(3, "CssClass", CssClass);
            builder.AddComponentParameter(4, "Visible", ShowModal);
            // Keeps ShowModal in step when the popup closes itself; outside clicks are disabled
            // above.
            builder.AddComponentParameter(5, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => ShowModal = value));
            builder.AddAttribute(6, "HeaderTemplate", (RenderFragment<IPopupElementInfo>)(context => header =>
            {
                if (!string.IsNullOrWhiteSpace(Title))
                {
                    header.OpenElement(7, "div");
                    header.AddAttribute(8, "class", "modal-header drag bg-primary text-white");
                    header.OpenElement(9, "span");
                    header.AddAttribute(10, "class", "modal-title");
                    header.AddContent(11, Title);
                    header.CloseElement();
                    header.CloseElement();
                }
            }));
            builder.AddAttribute(12, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(context => body =>
            {
                body.AddContent(13, ChildContent);
            }));
            builder.AddAttribute(14, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(context => footer =>
            {
                if (ShowSaveBtn)
                {
                    footer.OpenComponent<DxButton>(15);
                    footer.AddComponentParameter(16, "RenderStyle", ButtonRenderStyle.Primary);
                    footer.AddComponentParameter(17, "IconCssClass", "fas fa-save btn-icon");
                    footer.AddComponentParameter(18, "form", FormId);
                    // Submits the form named by FormId rather than raising a click handler here,
                    // so the popup stays open until the parent acts.
                    footer.AddComponentParameter(19, "SubmitFormOnClick", true);
                    footer.AddComponentParameter(20, "Text", "Speichern");
                    footer.CloseComponent();
                }
                footer.OpenComponent<DxButton>(21);
                footer.AddComponentParameter(22, "RenderStyle", ButtonRenderStyle.Secondary);
                // Reports false to the parent and then hides the popup, whether or not the form
                // was saved before.
                footer.AddComponentParameter(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ModalCancel));
                footer.AddComponentParameter(24, "Text", "Schließen");
                footer.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
