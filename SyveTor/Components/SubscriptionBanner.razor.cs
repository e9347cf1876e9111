/*
 * Compares the license's subscription end date with the day the component was created. It shows a
 * warning with the formatted date when fewer than 31 days remain, or an expired notice once the
 * date has passed. When the date is 31 or more days ahead, nothing renders.
 */
using SyveTor.Components.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using SyveTor.Shared.States;
using System;

namespace SyveTor.Components;

public class SubscriptionBanner : ComponentBase
{
    #region Properties
    /// <summary>
    /// Captured once per component instance, as local midnight converted to UTC. With a local
    /// offset east of UTC, this holds the previous evening. A page left open past midnight keeps
    /// comparing against the old day.
    /// </summary>
    private readonly DateTime _today = DateTime.Today.ToUniversalTime();

    [Inject] private LicenseStateProvider LicenseStateProvider { get; set; }
    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        #region <if>
        // TotalDays can be fractional. For example, a date 20 days ahead gives about 20, which
        // lies in [0, 31), so the upcoming-expiry notice shows. A difference of 31 or more skips
        // both branches. A negative difference fails this test and reaches the else-if below.
        if ((LicenseStateProvider.License.SubscriptionDate - _today).TotalDays is >= 0 and < 31)
        {
            #region <div>
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "mt-3");
            {
                #region <Alert>
                __builder.OpenComponent(2, typeof(Alert));
                __builder.AddComponentParameter(3, "Level", Alert.AlertLevel.Warning);
                __builder.AddAttribute(4, "ChildContent", (RenderFragment)(__builder2 => {
                    __builder2.AddMarkupContent(5, "\r\n            Ihre Subscription läuft am ");
                    {
                        __builder2.OpenElement(6, "b");
                        __builder2.AddContent(7, "'");
                        // Same dd.MM.yyyy pattern as the license view, wrapped in single quotes
                        // inside bold text.
                        __builder2.AddContent(8, LicenseStateProvider.License.SubscriptionDate.ToString("dd.MM.yyyy"));
                        __builder2.AddContent(9, "'");
                        __builder2.CloseElement();
                    }
                    __builder2.AddMarkupContent(10, " ab. Es ist nicht möglich Updates danach einzuspielen.\r\n        ");
                }
                ));
                __builder.CloseComponent();
                #endregion
            }
            __builder.CloseElement();
            #endregion
        }
        else if (LicenseStateProvider.License.SubscriptionDate < _today)
        {
            #region <div>
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "mt-3");
            {
                #region <Alert>
                __builder.OpenComponent(13, typeof(Alert));
                __builder.AddComponentParameter(14, "Level", Alert.AlertLevel.Warning);
                __builder.AddAttribute(15, "ChildContent", (RenderFragment)(__builder2 => {
                    __builder2.AddMarkupContent(16, "\r\n            Ihre Subscription ist abgelaufen, es ist nicht möglich weitere Updates einzuspielen.\r\n        ");
                }
                ));
                __builder.CloseComponent();
                #endregion
            }
            __builder.CloseElement();
            #endregion
        }
        #endregion
    }
}
