/*
 * Shows the person data gathered during the device process so that it can be confirmed before the
 * process goes on. It has a section for the visitor's own fields and the company, and a section
 * for the contact person. Each section appears only when its object is set, and each field appears
 * only when it holds text. Every field goes through AddDataRow, which wraps its elements in a
 * region. The footer raises AbortRequested or ProcessFinished and leaves all further flow to the
 * parent. ProcessItem.PersonModel must be non-null, because both sections read it unguarded.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Localization;
using SyveTor.Shared.TransferObjects;
namespace SyveTor.Components;
public class DeviceDataOverviewModule : ComponentBase {
    [CascadingParameter]
    private DeviceProcessItem ProcessItem { get; set; } = default!;
    [Inject]
    private ICulturedStringLocalizer<App> Locale { get; set; } = default!;
    [Parameter]
    public EventCallback AbortRequested { get; set; }
    [Parameter]
    public EventCallback ProcessFinished { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<DeviceViewContainer>(0);
        builder.AddComponentParameter(1, "BigLogo", false);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "col-12 col-xl-10");
            content.OpenElement(5, "div");
            content.AddAttribute(6, "class", "text-center mt-3 mb-5");
            content.OpenElement(7, "h1");
            content.AddContent(8, (string)Locale["device_dataview_title", ProcessItem.UiCulture]);
            content.CloseElement();
            content.OpenElement(10, "h2");
            content.AddAttribute(11, "class", "mt-2");
            content.AddContent(12, (string)Locale["device_dataview_subtitle", ProcessItem.UiCulture]);
            content.CloseElement();
            content.CloseElement();

            // When Person is null the whole section is skipped, including its heading. If
            // ContactPerson is also null, only the title and subtitle remain.
            if (ProcessItem.PersonModel.Person != null) {
                PersonEditDto person = ProcessItem.PersonModel.Person;
                content.OpenElement(13, "h3");
                content.AddAttribute(14, "class", "mb-4 text-center");
                content.AddContent(15, (string)Locale["your_data", ProcessItem.UiCulture]);
                content.CloseElement();
                content.OpenElement(17, "div");
                content.AddAttribute(18, "class", "row fs-3");
                // Null, empty and whitespace-only values produce no row, so a FirstName of "  "
                // leaves no blank line.
                if (!string.IsNullOrWhiteSpace(person.FirstName)) {
                    // The outer sequences 19, 26, 33 and so on only need to be distinct constants.
                    // The region that AddDataRow opens restarts its inner numbering at 0, so the
                    // gap of 7 is not required.
                    AddDataRow(content, 19, "first_name", person.FirstName);
                }
                if (!string.IsNullOrWhiteSpace(person.LastName)) {
                    AddDataRow(content, 26, "surname", person.LastName);
                }
                if (!string.IsNullOrWhiteSpace(person.Address)) {
                    AddDataRow(content, 33, "address", person.Address);
                }
                if (!string.IsNullOrWhiteSpace(person.ZipCode)) {
                    AddDataRow(content, 40, "zip_code", person.ZipCode);
                }
                if (!string.IsNullOrWhiteSpace(person.City)) {
                    AddDataRow(content, 47, "city", person.City);
                }
                if (!string.IsNullOrWhiteSpace(person.PhoneNumber)) {
                    AddDataRow(content, 54, "phone", person.PhoneNumber);
                }
                if (!string.IsNullOrWhiteSpace(person.EmailAddress)) {
                    AddDataRow(content, 61, "mail_address", person.EmailAddress);
                }
                // A row is added whenever the Company object exists, even if its Name is null or
                // blank. In that case the label appears with an empty value.
                if (ProcessItem.PersonModel.Company != null) {
                    AddDataRow(content, 68, "company", ProcessItem.PersonModel.Company.Name);
                }
                content.CloseElement();
            }

            // This section does not depend on the person section above, so it can appear on its
            // own.
            if (ProcessItem.PersonModel.ContactPerson != null) {
                PersonListDto contact = ProcessItem.PersonModel.ContactPerson;
                // The rule is emitted whenever a contact person exists, including when no person
                // section sits above it.
                content.AddMarkupContent(75, "<hr>");
                content.OpenElement(76, "h3");
                content.AddAttribute(77, "class", "mb-4 text-center");
                content.AddContent(78, (string)Locale["contact_person", ProcessItem.UiCulture]);
                content.CloseElement();
                content.OpenElement(80, "div");
                content.AddAttribute(81, "class", "row fs-3");
                if (!string.IsNullOrWhiteSpace(contact.FirstName)) {
                    AddDataRow(content, 82, "first_name", contact.FirstName);
                }
                if (!string.IsNullOrWhiteSpace(contact.LastName)) {
                    AddDataRow(content, 89, "surname", contact.LastName);
                }
                if (!string.IsNullOrWhiteSpace(contact.PhoneNumber)) {
                    AddDataRow(content, 96, "phone", contact.PhoneNumber);
                }
                content.CloseElement();
            }

            content.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<DeviceFooter>(104);
        builder.AddAttribute(105, "ChildContent", (RenderFragment)(footer => {
            footer.OpenComponent<DxButton>(106);
            footer.AddComponentParameter(107, "CssClass", "device-btn");
            // The callback is invoked with a null argument. The parent decides what aborting means
            // at this step.
            footer.AddComponentParameter(108, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => AbortRequested.InvokeAsync(null)));
            footer.AddComponentParameter(109, "RenderStyle", ButtonRenderStyle.Secondary);
            footer.AddComponentParameter(110, "SizeMode", (SizeMode?)SizeMode.Large);
            footer.AddComponentParameter(111, "Text", (string)Locale["abort", ProcessItem.UiCulture]);
            footer.CloseComponent();

            footer.OpenComponent<DxButton>(113);
            footer.AddComponentParameter(114, "CssClass", "device-btn");
            // The primary "next" button only signals that the data was accepted. Moving on is up
            // to the parent.
            footer.AddComponentParameter(115, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ProcessFinished.InvokeAsync(null)));
            footer.AddComponentParameter(116, "RenderStyle", ButtonRenderStyle.Primary);
            footer.AddComponentParameter(117, "SizeMode", (SizeMode?)SizeMode.Large);
            footer.AddComponentParameter(118, "Text", (string)Locale["next", ProcessItem.UiCulture]);
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one label/value pair as two grid columns. OpenRegion(sequence) gives the pair its own
    /// sequence scope, so the inner numbers 0–5 never clash between rows. Each call site must pass
    /// a distinct constant, so that omitted rows do not shift the renderer's matching. A null value
    /// renders an empty column.
    /// </summary>
    private void AddDataRow(RenderTreeBuilder builder, int sequence, string labelKey, string? value) {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        // On large screens the label takes offset 1 plus 5 columns and the value takes offset 1
        // plus 5, which totals 12, so the two sit side by side. At the medium breakpoint each
        // takes offset 1 plus 10 and they stack.
        builder.AddAttribute(1, "class", "col-12 col-md-10 col-lg-5 offset-md-1 offset-lg-1");
        builder.AddContent(2, (string)Locale[labelKey, ProcessItem.UiCulture]);
        builder.CloseElement();
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "col-12 col-md-10 col-lg-5 offset-md-1");
        builder.AddContent(5, value);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
