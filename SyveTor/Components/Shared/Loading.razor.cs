/*
 * Shows a centered, localized please-wait message with a spinner beneath it. The text is looked up
 * under the key please_wait in the injected localizer, which must be available since it is
 * dereferenced without a check.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SyveTor.Localization;

namespace SyveTor.Components.Shared
{
    public class Loading : ComponentBase
    {
        [Inject]
        private IStringLocalizer<App>? Locale { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "text-center");
            builder.OpenElement(2, "em");
            builder.AddContent(3, (string)Locale!["please_wait"]);
            builder.CloseElement();
            builder.AddMarkupContent(4, "<br>\r\n    <div class=\"spinner-border\" role=\"status\"></div>");
            builder.CloseElement();
        }
    }
}
