/*
 * Shows a warning Alert with the remaining allowance while Count is positive. Once Count is zero
 * or below, it shows a danger Alert saying that creating another item is no longer possible.
 */
using SyveTor.Components.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace SyveTor.Components;

public class LicenseWarning : ComponentBase
{
    #region Parameters
    [Parameter] public int Count { get; set; }
    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        #region <if>
        // For example, Count 2 renders the warning ending in "(noch 2 erlaubt)", while Count 0 or
        // any negative value takes the danger branch. One of the two Alerts always renders, so the
        // parent decides whether to show this component at all.
        if (Count > 0)
        {
            #region <Alert>
            __builder.OpenComponent(0, typeof(Alert));
            __builder.AddComponentParameter(1, "Level", Alert.AlertLevel.Warning);
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 => {
                __builder2.AddContent(3, "Ihr Lizenzlimit ist fast erreicht. (noch ");
                __builder2.AddContent(4, Count);
                __builder2.AddContent(5, " erlaubt)");
            }
            ));
            __builder.CloseComponent();
            #endregion
        }
        else
        {
            #region <Alert>
            __builder.OpenComponent(6, typeof(Alert));
            __builder.AddComponentParameter(7, "Level", Alert.AlertLevel.Danger);
            __builder.AddAttribute(8, "ChildContent", (RenderFragment)(__builder2 => {
                __builder2.AddMarkupContent(9, "Anlage nicht möglich, Lizenzlimit wurde erreicht!");
            }
            ));
            __builder.CloseComponent();
            #endregion
        }
        #endregion
    }
}
