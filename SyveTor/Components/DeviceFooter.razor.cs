/*
 * Wraps its child content in a bar fixed to the top of the viewport, with 3-unit margins, and
 * spreads the children to both ends with flex justify-content-between.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyveTor.Components;
public class DeviceFooter : ComponentBase {
    [Parameter]
    public RenderFragment ChildContent { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fixed-top m-3");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex justify-content-between align-items-center");
        // With two buttons, the first sits at the left edge and the second at the right. A single
        // button sits at the left.
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
    }
}
