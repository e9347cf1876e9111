/*
 * Renders the closing screen: a title that depends on the device role, the process's information
 * message, and a text configured for the booking direction. For inbound bookings, contact-person
 * placeholders in the configured text are replaced with HTML-encoded values. Both direction texts
 * are output as MarkupString, so the configured text is inserted as HTML as it stands. Only the
 * substituted values are encoded.
 */
using System.Net;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Localization;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;
namespace SyveTor.Components;
public class DeviceFinishModule : ComponentBase {
    [CascadingParameter]
    private DeviceProcessItem ProcessItem { get; set; } = default!;
    [Inject]
    private ICulturedStringLocalizer<App> Locale { get; set; } = default!;
    /// <summary>
    /// Devices with the SelfCheckin role get the register-specific title, and every other role gets
    /// the general finish title.
    /// </summary>
    private string Title => ProcessItem.Device.Role == DeviceRole.SelfCheckin ? Locale["device_register_finish_title", ProcessItem.UiCulture] : Locale["device_finish_title", ProcessItem.UiCulture];

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<DeviceViewContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => {
            content.OpenElement(2, "div");
            content.AddAttribute(3, "class", "text-center p-4");
            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "text-center");
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "text-center mt-3 mb-5");
            content.OpenElement(8, "h1");
            content.AddContent(9, Title);
            content.CloseElement();
            content.OpenElement(11, "h2");
            content.AddAttribute(12, "class", "mt-2");
            content.AddContent(13, ProcessItem.InformationMessage);
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
            // Any direction other than Direction.In falls to the else branch and shows the out
            // text.
            if (ProcessItem.BookingDirection == Direction.In) {
                content.OpenElement(14, "span");
                content.AddAttribute(15, "class", "display-5");
                content.AddContent(16, new MarkupString(GetInBookingText()));
                content.CloseElement();
            } else {
                content.OpenElement(17, "span");
                content.AddAttribute(18, "class", "display-5");
                content.AddContent(19, new MarkupString(GetOutBookingText()));
                content.CloseElement();
            }
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    private string GetInBookingText() {
        // Null or empty configured text yields "", which leaves an empty span.
        if (string.IsNullOrEmpty(ProcessItem.Device.AfterInBookingText)) {
            return "";
        }
        string ret = ProcessItem.Device.AfterInBookingText;
        // Replace placeholders with actual values
        if (ProcessItem.PersonModel.ContactPerson != null) {
            // Replace is ordinal and case-sensitive, so only the exact token matches. For example,
            // "Ask for {ContactFirstName}" with FirstName "A&B" becomes "Ask for A&amp;B".
            ret = ret.Replace("{ContactFirstName}", WebUtility.HtmlEncode(ProcessItem.PersonModel.ContactPerson.FirstName));
            ret = ret.Replace("{ContactLastName}", WebUtility.HtmlEncode(ProcessItem.PersonModel.ContactPerson.LastName));
            ret = ret.Replace("{ContactPhone}", WebUtility.HtmlEncode(ProcessItem.PersonModel.ContactPerson.PhoneNumber));
            ret = ret.Replace("{ContactMail}", WebUtility.HtmlEncode(ProcessItem.PersonModel.ContactPerson.EmailAddress));
        }
        return ret;
    }
    /// <summary>
    /// The out text has no placeholder handling and is returned exactly as configured.
    /// </summary>
    private string GetOutBookingText() {
        if (string.IsNullOrEmpty(ProcessItem.Device.AfterOutBookingText)) {
            return "";
        }
        return ProcessItem.Device.AfterOutBookingText;
    }
}
