/*
 * Renders one license supporter as a div with two paragraphs, all read from Supporter: bold name,
 * address and city separated by line breaks, then the phone number and e-mail address. The phone
 * and e-mail are each rendered as a link whose href is the value prefixed with the tel: or mailto:
 * scheme.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.License;

namespace SyveTor.Components
{
    public class _LicenseSupporterCard : ComponentBase
    {
        [Parameter]
        public LicenseSupporter Supporter { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");

            builder.OpenElement(1, "p");
            builder.OpenElement(2, "b");
            // Supporter has no default, so it must be supplied before rendering; if it is null,
            // this first property access throws.
            builder.AddContent(3, Supporter.Name);
            builder.CloseElement();
            builder.AddMarkupContent(4, "<br>\r\n        ");
            builder.AddContent(5, Supporter.Address);
            builder.AddMarkupContent(6, "<br>\r\n        ");
            builder.AddContent(7, Supporter.City);
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n    ");

            builder.OpenElement(9, "p");
            builder.AddMarkupContent(10, "\r\n        Tel.:&nbsp;");
            builder.OpenElement(11, "a");
            // Plain string concatenation builds the link target, so a null PhoneNumber yields just
            // "tel:" while the link text stays empty.
            builder.AddAttribute(12, "href", "tel:" + Supporter.PhoneNumber);
            builder.AddContent(13, Supporter.PhoneNumber);
            builder.CloseElement();
            builder.AddMarkupContent(14, "<br>\r\n        E-Mail:&nbsp;");
            builder.OpenElement(15, "a");
            builder.AddAttribute(16, "href", "mailto:" + Supporter.EmailAddress);
            builder.AddContent(17, Supporter.EmailAddress);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
