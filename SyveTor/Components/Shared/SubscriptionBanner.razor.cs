/*
 * Shows a warning banner about the license subscription: one message once the subscription date
 * has passed, another while it ends within the next 31 days, and nothing otherwise. The date is
 * read from the injected LicenseStateProvider on each render and compared with a today value fixed
 * when the instance is created.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Shared.States;

namespace SyveTor.Components.Shared
{
    public class SubscriptionBanner : ComponentBase
    {
        [Inject]
        private LicenseStateProvider? LicenseStateProvider { get; set; }

        /// <summary>
        /// Captured once at construction and converted to UTC, so a long-lived instance keeps
        /// comparing against the day it was created.
        /// </summary>
        private readonly DateTime _today = DateTime.Today.ToUniversalTime();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var subscriptionDate = LicenseStateProvider!.License.SubscriptionDate;

            // The expired case returns early, so the closing-soon check never runs for past dates;
            // the two branches use separate sequence ranges.
            if (subscriptionDate < _today)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "mt-3");
                builder.OpenComponent<Alert>(13);
                builder.AddComponentParameter(14, "Level", Alert.AlertLevel.Warning);
                builder.AddAttribute(15, "ChildContent", (RenderFragment)(content =>
                    content.AddMarkupContent(16, "Ihre Subscription ist abgelaufen, es ist nicht möglich weitere Updates einzuspielen.")));
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            // A subscription ending 20 days after today gives 20 < 31 and shows the notice; one
            // ending 40 days ahead shows nothing.
            if ((subscriptionDate - _today).TotalDays < 31d)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "mt-3");
                builder.OpenComponent<Alert>(2);
                builder.AddComponentParameter(3, "Level", Alert.AlertLevel.Warning);
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(5, "Ihre Subscription läuft am ");
                    content.OpenElement(6, "b");
                    content.AddContent(7, "'");
                    content.AddContent(8, subscriptionDate.ToString("dd.MM.yyyy"));
                    content.AddContent(9, "'");
                    content.CloseElement();
                    content.AddMarkupContent(10, " ab. Es ist nicht möglich Updates danach einzuspielen.");
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
    }
}
