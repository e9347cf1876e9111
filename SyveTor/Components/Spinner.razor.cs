/*
 * Renders a bare Bootstrap spinner inside an inline span, with no text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyveTor.Components;

public class Spinner : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        #region <span>
        // role="status" lets assistive technology announce the spinner as a status region.
        __builder.AddMarkupContent(0, "<span class=\"spinner-border\" role=\"status\"></span>");
        #endregion
    }
}
