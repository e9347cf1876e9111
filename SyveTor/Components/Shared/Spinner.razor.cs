/*
 * Renders a single inline spinner span with a status role and no text or parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyveTor.Components.Shared
{
    public class Spinner : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<span class=\"spinner-border\" role=\"status\"></span>");
        }
    }
}
