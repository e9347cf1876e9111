/*
 * Warns about the license limit: a positive Count shows how many more entries are allowed, while
 * zero or a negative value shows a danger alert that creation is blocked.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyveTor.Components.Shared
{
    public class LicenseWarning : ComponentBase
    {
        [Parameter]
        public int Count { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Count > 0)
            {
                builder.OpenComponent<Alert>(0);
                builder.AddComponentParameter(1, "Level", Alert.AlertLevel.Warning);
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
                {
                    // With Count 3 the text reads "... (noch 3 erlaubt)".
                    content.AddContent(3, "Ihr Lizenzlimit ist fast erreicht. (noch ");
                    content.AddContent(4, Count);
                    content.AddContent(5, " erlaubt)");
                }));
                builder.CloseComponent();
                // Returning here keeps the danger alert from rendering as well.
                return;
            }

            builder.OpenComponent<Alert>(6);
            builder.AddComponentParameter(7, "Level", Alert.AlertLevel.Danger);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(9, "Anlage nicht möglich, Lizenzlimit wurde erreicht!")));
            builder.CloseComponent();
        }
    }
}
