/*
 * Renders a fixed, parameterless notice, centred in a full-width, full-height row: a danger-level
 * Alert whose static markup says the module is not licensed and asks the user to contact their
 * dealer.
 */
using SyveTor.Components.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyveTor.Components
{
    public class _LicenseModuleError : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row h-100 w-100 justify-content-center align-items-center");
            builder.OpenComponent<Alert>(2);
            builder.AddComponentParameter(3, "Level", Alert.AlertLevel.Danger);
            // The alert text goes in as a RenderFragment, so the Alert component places it inside
            // its own markup; the sequence numbers continue inside the fragment.
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(5, "<strong>Dieses Modul ist nicht lizensiert!</strong><br>\r\n        ");
                content.AddMarkupContent(6, "<small>Bitte setzen Sie sich mit ihrem Händler in Verbindung.</small>");
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
