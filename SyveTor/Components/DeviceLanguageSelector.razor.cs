/*
 * Shows a flag for each language configured on the cascaded process item's device, sorted by
 * locale name, and lets the user pick one. A pick sets that culture as the item's UI culture and
 * raises ProcessFinished with true. A device with exactly one language gets the same result from
 * OnParametersSet without a click. Until the cascaded item is present a loading indicator is
 * rendered.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Components.Shared;
using SyveTor.Localization;
using SyveTor.Services;
using SyveTor.Shared.TransferObjects;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SyveTor.Components;

public class DeviceLanguageSelector : ComponentBase
{
    [CascadingParameter]
    DeviceProcessItem ProcessItem { get; set; }

    [Parameter]
    public EventCallback Abort { get; set; }

    [Parameter]
    public EventCallback<bool> ProcessFinished { get; set; }

    [Inject]
    private ToastService Toaster { get; set; }

    [Inject]
    private LanguageService Service { get; set; }

    [Inject]
    private ICulturedStringLocalizer<App> Locale { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DeviceViewContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            if (ProcessItem == null)
            {
                content.OpenComponent<Loading>(19);
                content.CloseComponent();
                return;
            }

            // Zero or one language takes this branch and renders the error alert. With exactly
            // one, OnParametersSet has already selected it and raised ProcessFinished, so no flag
            // is offered.
            if (ProcessItem.Device.Languages.Count <= 1)
            {
                content.OpenComponent<Alert>(15);
                content.AddComponentParameter(16, "Level", Alert.AlertLevel.Danger);
                content.AddAttribute(17, "ChildContent", (RenderFragment)(alert => alert.AddContent(18, "No Language defined for this Device!")));
                content.CloseComponent();
                return;
            }

            foreach (var lang in ProcessItem.Device.Languages.OrderBy(p => p.LocaleName))
            {
                // GetCultureInfo throws CultureNotFoundException for a locale name .NET does not
                // recognise, which would abort rendering of the whole list.
                var culture = System.Globalization.CultureInfo.GetCultureInfo(lang.LocaleName);

                content.OpenElement(2, "div");
                content.AddAttribute(3, "class", "text-center m-5");

                content.OpenElement(4, "img");
                content.AddAttribute(5, "src", "img/flags/" + lang.LocaleName + ".png");
                content.AddAttribute(6, "alt", lang.LocaleName);
                content.AddAttribute(7, "title", culture.NativeName);
                // A missing flag file makes the browser swap in a generic image. Clearing onerror
                // first stops an endless reload loop if that image fails too.
                content.AddAttribute(8, "onerror", "this.onerror=null; this.src='img/flags/invalid.png'");
                // foreach gives each iteration its own lang variable, so every flag's handler
                // selects its own locale rather than the last one in the list.
                content.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectLanguage(lang.LocaleName)));
                content.AddAttribute(10, "class", "mb-1");
                content.CloseElement();

                // For a signature, the heading is the language's native name. Otherwise it is the
                // check-in/out text resolved in that same culture, so each caption appears in the
                // language it offers.
                if (ProcessItem.TargetAction == DeviceTargetAction.Signature)
                {
                    content.OpenElement(11, "h4");
                    content.AddContent(12, culture.NativeName);
                    content.CloseElement();
                }
                else
                {
                    content.OpenElement(13, "h4");
                    content.AddContent(14, (string)Locale["device_language_checkin_out", culture]);
                    content.CloseElement();
                }

                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        if (ProcessItem.Device.Languages.Count == 1)
            SelectLanguage(ProcessItem.Device.Languages.First().LocaleName);
    }

    private void SelectLanguage(string locale)
    {
        // Later steps, such as the signature module, resolve all their texts with this UiCulture,
        // so it has to be set before ProcessFinished fires.
        ProcessItem.UiCulture = System.Globalization.CultureInfo.GetCultureInfo(locale);
        ProcessFinished.InvokeAsync(true);
    }
}
