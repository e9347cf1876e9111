/*
 * Sets the browser tab title to a fixed prefix plus Title through PageTitle and shows the same
 * Title, without the prefix, as a centered page heading; Title falls back to a placeholder when
 * the caller sets none.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SyveTor.Components.Shared
{
    public class PageHeader : ComponentBase
    {
        [Parameter]
        public string Title { get; set; } = "Seitentitel";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(2, "SMARTentry - ");
                content.AddContent(3, Title);
            }));
            builder.CloseComponent();

            builder.OpenElement(5, "h1");
            builder.AddAttribute(6, "class", "display-5 text-center mb-4");
            builder.AddContent(7, Title);
            builder.CloseElement();
        }
    }
}
