/*
 * Renders the opening kiosk screen, which offers check-in and check-out buttons, shows the device
 * name in a corner and has an abort button in the footer. Every text is looked up in the UI
 * culture of the cascaded process item. The device's own welcome texts are used when they are set.
 * The component keeps no state of its own: each button only raises its callback, and the parent
 * decides which screen comes next.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Localization;
using SyveTor.Shared.TransferObjects;
namespace SyveTor.Components;
public class DeviceCheckinStartscreen : ComponentBase {
    /// <summary>
    /// Must be cascaded before the first render, because every text on the screen reads
    /// ProcessItem.Device or ProcessItem.UiCulture.
    /// </summary>
    [CascadingParameter]
    public DeviceProcessItem ProcessItem { get; set; } = default!;
    [Inject]
    private ICulturedStringLocalizer<App> Locale { get; set; } = default!;
    /// <summary>
    /// Raised with no argument. The parent owns the step that follows, and this component never
    /// changes ProcessItem itself.
    /// </summary>
    [Parameter]
    public EventCallback CheckinClicked { get; set; } = default!;
    [Parameter]
    public EventCallback CheckoutClicked { get; set; } = default!;
    [Parameter]
    public EventCallback Abort { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<DeviceViewContainer>(0);
        // The layout is passed to DeviceViewContainer as a RenderFragment. The sequence numbers
        // inside it must stay fixed literals so that the renderer can match elements between
        // renders.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => {
            content.OpenElement(2, "div");
            content.AddAttribute(3, "class", "text-center mt-3");
            content.OpenElement(4, "h1");
            // The default is used only when WelcomeTitle is null. An empty string is not null, so
            // it renders an empty heading.
            content.AddContent(5, ProcessItem.Device.WelcomeTitle ?? (string)Locale["device_default_welcome_title", ProcessItem.UiCulture]);
            content.CloseElement();
            content.OpenElement(7, "h2");
            content.AddAttribute(8, "class", "mt-2");
            // The subtitle follows the same rule as the title, with its own localized fallback.
            content.AddContent(9, ProcessItem.Device.WelcomeSubtitles ?? (string)Locale["device_default_welcome_register_subtitle", ProcessItem.UiCulture]);
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(10, "<div class=\"flex-break\"></div>");
            content.OpenElement(11, "div");
            content.AddAttribute(12, "class", "d-flex flex-wrap justify-content-center align-content-center");

            content.OpenComponent<DxButton>(13);
            content.AddComponentParameter(14, "CssClass", "p-5 fs-1 touch-none m-4");
            // Creating the callback with this component as receiver makes the component re-render
            // once the parent's handler has finished. The MouseEventArgs are ignored.
            content.AddComponentParameter(15, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => CheckinClicked.InvokeAsync()));
            content.AddComponentParameter(16, "Text", (string)Locale["check_in", ProcessItem.UiCulture]);
            content.AddComponentParameter(17, "IconCssClass", "fas fa-sign-in-alt me-2");
            content.AddComponentParameter(18, "SizeMode", (SizeMode?)SizeMode.Large);
            content.CloseComponent();

            content.OpenComponent<DxButton>(20);
            content.AddComponentParameter(21, "CssClass", "p-5 fs-1 touch-none m-4");
            content.AddComponentParameter(22, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => CheckoutClicked.InvokeAsync()));
            content.AddComponentParameter(23, "Text", (string)Locale["check_out", ProcessItem.UiCulture]);
            content.AddComponentParameter(24, "IconCssClass", "fas fa-sign-out-alt me-2");
            content.AddComponentParameter(25, "SizeMode", (SizeMode?)SizeMode.Large);
            content.CloseComponent();

            content.CloseElement();
        }));
        builder.CloseComponent();

        // The device label is rendered outside the container and is absolutely positioned at the
        // bottom-right corner, five pixels in from each edge.
        builder.OpenElement(27, "span");
        builder.AddAttribute(28, "style", "position:absolute; bottom: 5px; right: 5px;");
        builder.AddAttribute(29, "class", "fs-4");
        builder.OpenElement(30, "small");
        builder.AddContent(31, (string)Locale["device", ProcessItem.UiCulture]);
        builder.AddContent(32, ": ");
        builder.AddContent(33, ProcessItem.Device.Name);
        builder.CloseElement();
        builder.CloseElement();

        // The footer holds only the abort action, which raises Abort without an argument.
        builder.OpenComponent<DeviceFooter>(35);
        builder.AddAttribute(36, "ChildContent", (RenderFragment)(footer => {
            footer.OpenComponent<DxButton>(37);
            footer.AddComponentParameter(38, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Abort.InvokeAsync()));
            footer.AddComponentParameter(39, "CssClass", "device-btn");
            footer.AddComponentParameter(40, "RenderStyle", ButtonRenderStyle.Secondary);
            footer.AddComponentParameter(41, "SizeMode", (SizeMode?)SizeMode.Large);
            footer.AddComponentParameter(42, "Text", (string)Locale["abort", ProcessItem.UiCulture]);
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
