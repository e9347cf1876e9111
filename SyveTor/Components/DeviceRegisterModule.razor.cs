/*
 * Renders a self-registration form on a device screen for the cascaded process item's register
 * model. The form has five text fields bound to that model, and a footer holds abort and next
 * buttons. The model's EditContext is created once in OnInitialized; if there is no model, only
 * the headings render and the next button stays disabled. The footer's next button submits the
 * form by its id from outside it, and only a valid submit hands the model to ProcessFinished,
 * while abort just raises AbortRequested. All text is localized with the process item's UI
 * culture.
 */
using System.Linq.Expressions;
using Blazored.FluentValidation;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SyveTor.Localization;
using SyveTor.Services;
using SyveTor.Shared.TransferObjects;
using Serilog;

namespace SyveTor.Components;

public class DeviceRegisterModule : ComponentBase
{
    /// <summary>
    /// Applied to every layout item's CssClass and to every editor; the first-name editor gets
    /// "fs-3 input".
    /// </summary>
    private const string FieldCss = "fs-3";

    /// <summary>
    /// Cascaded from an ancestor; SelfRegisterModel and Localize dereference it without a null
    /// check, so it must be present before the first render.
    /// </summary>
    [CascadingParameter] private DeviceProcessItem ProcessItem { get; set; }
    [Parameter] public EventService EventService { get; set; }
    [Parameter] public PersonService PersonService { get; set; }
    [Parameter] public EventCallback AbortRequested { get; set; }
    [Parameter] public EventCallback<SelfRegisterModel> ProcessFinished { get; set; }
    [Parameter] public EventCallback<bool> ValidationResult { get; set; }
    [Inject] private ICulturedStringLocalizer<App> Locale { get; set; }
    [Inject] private PersonDocumentService PersonDocumentService { get; set; }

    private EditContext EditContext { get; set; }

    /// <summary>
    /// Reads through to the process item on each access, but EditContext keeps the instance seen in
    /// OnInitialized, so a later replacement of RegisterModel is not what gets validated.
    /// </summary>
    private SelfRegisterModel SelfRegisterModel
    {
        get => ProcessItem.RegisterModel;
    }

    private ContactPersonDialog ContactPersonSelectDialog { get; set; }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        // Without a model no EditContext exists; BuildFormContent then stops after the headings,
        // and the next button's Enabled falls back to false.
        if (SelfRegisterModel != null)
        {
            EditContext = new EditContext(SelfRegisterModel);
        }
    }

    /// <summary>
    /// Shared by both EditForm callbacks: an invalid submit ends here, and a valid one passes the
    /// same model instance the fields edited.
    /// </summary>
    private async Task HandleSubmitAsync(bool isValid)
    {
        if (!isValid)
        {
            return;
        }

        await ProcessFinished.InvokeAsync(SelfRegisterModel);
    }

    /// <summary>
    /// Uses the process item's UiCulture rather than the thread's current culture.
    /// </summary>
    private string Localize(string key) => Locale[key, ProcessItem.UiCulture];

    /// <summary>
    /// Form and footer are siblings, so the next button sits outside the EditForm and reaches it
    /// through the form attribute.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DeviceViewContainer>(0);
        builder.AddComponentParameter(1, "CenterContent", false);
        builder.AddComponentParameter(2, "BigLogo", false);
        builder.AddAttribute(3, "ChildContent", new RenderFragment(BuildFormContent));
        builder.CloseComponent();

        builder.OpenComponent<DeviceFooter>(4);
        builder.AddAttribute(5, "ChildContent", new RenderFragment(BuildFooterContent));
        builder.CloseComponent();
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "text-center mt-3 mb-5");
        builder.OpenElement(2, "h1");
        builder.AddContent(3, Localize("device_register_form_title"));
        builder.CloseElement();
        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "class", "mt-2");
        builder.AddContent(6, Localize("device_register_form_subtitle"));
        builder.CloseElement();
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "style", "font-size:0.8rem");
        // Wrapped in MarkupString so any HTML in the localized text is emitted as markup, not
        // escaped.
        builder.AddContent(9, new MarkupString(Localize("device_required_fields")));
        builder.CloseElement();
        builder.CloseElement();

        if (SelfRegisterModel == null)
        {
            return;
        }

        builder.AddMarkupContent(10, "<div style=\"height:100px\"></div>");
        builder.OpenComponent<EditForm>(11);
        builder.AddComponentParameter(12, "EditContext", EditContext);
        // Both outcomes funnel into HandleSubmitAsync with a validity flag; the id set next is
        // what the footer button targets.
        builder.AddComponentParameter(13, "OnInvalidSubmit", EventCallback.Factory.Create<EditContext>(this, () => HandleSubmitAsync(false)));
        builder.AddComponentParameter(14, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, () => HandleSubmitAsync(true)));
        builder.AddComponentParameter(15, "id", "register-form");
        // The EditContext argument is ignored because the fields already bind to this component's
        // EditContext, the same one given to the form.
        builder.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(_ => BuildFormFields));
        builder.CloseComponent();
    }

    private void BuildFormFields(RenderTreeBuilder builder)
    {
        // Both validators attach to the form's EditContext, so data-annotation and
        // FluentValidation rules both decide validity.
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();
        builder.OpenComponent<FluentValidationValidator>(1);
        builder.CloseComponent();

        builder.OpenComponent<DxFormLayout>(2);
        builder.AddComponentParameter(3, "SizeMode", SizeMode.Large);
        builder.AddComponentParameter(4, "CaptionPosition", CaptionPosition.Vertical);
        builder.AddAttribute(5, "ChildContent", new RenderFragment(BuildLayoutItems));
        builder.CloseComponent();
    }

    private void BuildLayoutItems(RenderTreeBuilder builder)
    {
        // Offsets alternate, for example "fs-3" + " offset-lg-1 offset-xl-1": on xl, offset 1 +
        // span 5 followed by offset 0 + span 5 puts two fields per row; on lg, offset 1 + span 10
        // gives one per row.
        AddTextItem(builder, 0, Localize("first_name"), " offset-lg-1 offset-xl-1", FieldCss + " input", "first-name",
            SelfRegisterModel.FirstName, value => SelfRegisterModel.FirstName = value, () => SelfRegisterModel.FirstName);
        AddTextItem(builder, 1, Localize("surname") + " *", " offset-lg-1 offset-xl-0", FieldCss, null,
            SelfRegisterModel.LastName, value => SelfRegisterModel.LastName = value, () => SelfRegisterModel.LastName);
        AddTextItem(builder, 2, Localize("company"), " offset-lg-1 offset-xl-1", FieldCss, null,
            SelfRegisterModel.CompanyName, value => SelfRegisterModel.CompanyName = value, () => SelfRegisterModel.CompanyName);
        AddTextItem(builder, 3, Localize("phone"), " offset-lg-1 offset-xl-0", FieldCss, null,
            SelfRegisterModel.PhoneNumber, value => SelfRegisterModel.PhoneNumber = value, () => SelfRegisterModel.PhoneNumber);
        AddTextItem(builder, 4, Localize("mail_address"), " offset-lg-1 offset-xl-1", FieldCss, null,
            SelfRegisterModel.EmailAddress, value => SelfRegisterModel.EmailAddress = value, () => SelfRegisterModel.EmailAddress);
    }

    private void AddTextItem(RenderTreeBuilder builder, int sequence, string caption, string offsetCss, string editorCss, string id,
        string value, Action<string> valueChanged, Expression<Func<string>> valueExpression)
    {
        // A region scopes sequence numbers, so each item reuses 0–7 inside while the outer
        // sequence keeps the five items apart.
        builder.OpenRegion(sequence);
        builder.OpenComponent<DxFormLayoutItem>(0);
        builder.AddComponentParameter(1, "Caption", caption);
        builder.AddComponentParameter(2, "ColSpanXs", 12);
        builder.AddComponentParameter(3, "ColSpanMd", 12);
        builder.AddComponentParameter(4, "ColSpanLg", 10);
        builder.AddComponentParameter(5, "ColSpanXl", 5);
        builder.AddComponentParameter(6, "CssClass", FieldCss + offsetCss);
        // The template closes over this render's value, callback and expression; TextChanged
        // writes through the setter, and TextExpression names the bound model property.
        builder.AddAttribute(7, "Template", (RenderFragment<object>)(_ => editorBuilder =>
        {
            editorBuilder.OpenComponent<DxTextBox>(0);
            // When no id is given, sequence 1 is skipped, which is allowed since sequences only
            // need to stay fixed and ascending.
            if (id != null)
            {
                editorBuilder.AddComponentParameter(1, "Id", id);
            }
            editorBuilder.AddComponentParameter(2, "SizeMode", SizeMode.Large);
            editorBuilder.AddComponentParameter(3, "CssClass", editorCss);
            editorBuilder.AddComponentParameter(4, "Text", value);
            editorBuilder.AddComponentParameter(5, "TextChanged", EventCallback.Factory.Create(this, valueChanged));
            editorBuilder.AddComponentParameter(6, "TextExpression", valueExpression);
            editorBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void BuildFooterContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxButton>(0);
        builder.AddComponentParameter(1, "CssClass", "device-btn");
        // Raises AbortRequested without touching the model or validating.
        builder.AddComponentParameter(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => AbortRequested.InvokeAsync()));
        builder.AddComponentParameter(3, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.AddComponentParameter(4, "SizeMode", SizeMode.Large);
        builder.AddComponentParameter(5, "Text", Localize("abort"));
        builder.CloseComponent();

        builder.OpenComponent<DxButton>(6);
        builder.AddComponentParameter(7, "CssClass", "device-btn");
        // SubmitFormOnClick with form "register-form" submits the EditForm although this button
        // renders in the footer, outside it.
        builder.AddComponentParameter(8, "SubmitFormOnClick", true);
        builder.AddComponentParameter(9, "form", "register-form");
        builder.AddComponentParameter(10, "RenderStyle", ButtonRenderStyle.Primary);
        builder.AddComponentParameter(11, "SizeMode", SizeMode.Large);
        builder.AddComponentParameter(12, "Text", Localize("next"));
        // Validate reruns the validators on each footer render, so the button enables only once
        // the current values pass; with no EditContext it stays disabled.
        builder.AddComponentParameter(13, "Enabled", EditContext?.Validate() ?? false);
        builder.CloseComponent();
    }
}
