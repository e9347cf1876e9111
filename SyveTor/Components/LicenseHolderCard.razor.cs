/*
 * Renders one license holder as a div with two paragraphs, both read from Holder: the first holds
 * the company name in bold followed by a line break, the second an e-mail label followed by the
 * address.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.License;

namespace SyveTor.Components
{
    public class _LicenseHolderCard : ComponentBase
    {
        [Parameter]
        public LicenseHolder Holder { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");

            builder.OpenElement(1, "p");
            builder.OpenElement(2, "b");
            // Holder has no default, so it must be supplied before rendering; if it is null,
            // reading its properties here throws.
            builder.AddContent(3, Holder.CompanyName);
            builder.CloseElement();
            builder.AddMarkupContent(4, "<br>");
            builder.CloseElement();
            builder.AddMarkupContent(5, "\r\n    ");

            builder.OpenElement(6, "p");
            builder.AddMarkupContent(7, "\r\n        E-Mail:&nbsp;");
            builder.AddContent(8, Holder.EmailAddress);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
