/*
 * Displays ProcessItem.ErrorMessage as a large centered heading inside a danger-level Alert that
 * fills the viewport height. The class declares BlankLayout as its layout. The screen offers no
 * button or callback, so it has no way to leave this state itself.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Components.Layout;
using SyveTor.Components.Shared;
using SyveTor.Shared.TransferObjects;
namespace SyveTor.Components;
[Layout(typeof(BlankLayout))]
public class DeviceError : ComponentBase {
    [CascadingParameter]
    private DeviceProcessItem ProcessItem { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        // The outer div takes the full viewport height, and align-self-center on the inner div
        // centres the alert vertically in it.
        builder.AddAttribute(1, "class", "d-flex vh-100");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex w-100 justify-content-center align-self-center");
        builder.OpenComponent<Alert>(4);
        builder.AddComponentParameter(5, "Level", Alert.AlertLevel.Danger);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => {
            content.OpenElement(7, "h1");
            content.AddAttribute(8, "class", "display-5 text-center");
            // A null ErrorMessage renders an empty heading, not a placeholder.
            content.AddContent(9, ProcessItem.ErrorMessage);
            content.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }
}
