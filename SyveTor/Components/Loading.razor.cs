/*
 * Shows a centered, localized please-wait text above a Bootstrap spinner.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SyveTor.Components;

public class Loading : ComponentBase
{
    #region Properties
    [Inject] private IStringLocalizer<SyveTor.Localization.App> Locale { get; set; }
    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        #region <div>
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "text-center");
        {
            #region <em>
            __builder.OpenElement(2, "em");
            // The indexer returns a LocalizedString, and the cast takes its Value, looked up by
            // the injected localizer for the current UI culture.
            __builder.AddContent(3, (string)Locale["please_wait"]);
            __builder.CloseElement();
            #endregion
            __builder.AddMarkupContent(4, "<br>\r\n    <div class=\"spinner-border\" role=\"status\"></div>");
        }
        __builder.CloseElement();
    }
    #endregion
}
