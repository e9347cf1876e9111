/*
 * Renders one toast notification from a ToastInfo: header colour, icon and German heading chosen
 * by its level, an optional animated progress bar, and the content as the body. When the toast has
 * a timeout, a one-shot timer started at initialization asks ToastService to hide it by id. The
 * close button makes the same call at once. The component never removes itself; removal goes
 * through that service call.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Services;
using System.Timers;

namespace SyveTor.Components.Shared;

public class Toast : ComponentBase, IDisposable
{
    private System.Timers.Timer? _timer;

    [Inject]
    public ToastService ToastService { get; set; } = default!;

    [Parameter]
    public ToastInfo ToastInfo { get; set; } = default!;

    private string Heading { get; set; } = default!;
    private string TextCssClass { get; set; } = default!;
    private string BackgroundCssClass { get; set; } = default!;
    private string IconCssClass { get; set; } = default!;

    /// <summary>
    /// The timer is created only here, so changing Timeout after the first render has no effect; a
    /// toast without a Timeout stays until it is closed.
    /// </summary>
    protected override void OnInitialized()
    {
        if (!ToastInfo.Timeout.HasValue)
        {
            return;
        }

        // AutoReset false makes the timer fire only once; Interval is in milliseconds, e.g. 5000
        // for five seconds.
        _timer = new System.Timers.Timer()
        {
            AutoReset = false,
            Interval = ToastInfo.Timeout.Value
        };
        // Elapsed is raised on a thread-pool thread, not the renderer's thread, so HideToast only
        // calls the service and does not touch rendering itself.
        _timer.Elapsed += HideToast;
        _timer.Start();
    }

    /// <summary>
    /// Recomputed on every parameter set, so the styling follows the current level of ToastInfo.
    /// </summary>
    protected override void OnParametersSet()
    {
        BuildToastSettings(ToastInfo);
    }

    private void BuildToastSettings(ToastInfo info)
    {
        switch (info.Level)
        {
            case ToastLevel.Info:
                BackgroundCssClass = "bg-info";
                TextCssClass = "text-white";
                IconCssClass = "fas fa-info mr-2";
                Heading = "Info";
                break;

            case ToastLevel.Success:
                BackgroundCssClass = "bg-success";
                TextCssClass = "text-white";
                IconCssClass = "fas fa-check mr-2";
                Heading = "Erfolg";
                break;

            case ToastLevel.Warning:
                BackgroundCssClass = "bg-warning";
                TextCssClass = "text-white";
                IconCssClass = "fas fa-exclamation-triangle mr-2";
                Heading = "Warnung";
                break;

            case ToastLevel.Error:
                BackgroundCssClass = "bg-danger";
                TextCssClass = "text-white";
                IconCssClass = "fas fa-bug mr-2";
                Heading = "Fehler";
                break;

            // An unlisted level keeps the previous values, or nulls on the first run, so the
            // header then has no colour, icon or heading.
            default:
                return;
        }
    }

    private void HideToast(object? sender, ElapsedEventArgs? args)
    {
        ToastService.Hide(ToastInfo.Id);
    }

    /// <summary>
    /// Releases the timer when the toast leaves the page.
    /// </summary>
    public void Dispose()
    {
        _timer?.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "toast fade show mb-2");
        builder.AddAttribute(2, "style", "min-width: 350px");
        builder.AddAttribute(3, "role", "alert");
        builder.AddAttribute(4, "aria-live", "assertive");
        builder.AddAttribute(5, "aria-atomic", "true");
        builder.AddAttribute(6, "id", ToastInfo.Id);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "toast-header " + BackgroundCssClass + " " + TextCssClass);
        builder.OpenElement(9, "i");
        builder.AddAttribute(10, "class", IconCssClass + " me-2");
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n        ");
        builder.OpenElement(12, "strong");
        builder.AddAttribute(13, "class", "me-auto");
        builder.AddAttribute(14, "title", ToastInfo.Id);
        builder.AddContent(15, Heading);
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n        ");
        builder.OpenElement(17, "small");
        builder.AddContent(18, ToastInfo.Time.ToString("HH:mm"));
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n        ");
        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "type", "button");
        // Closing by hand follows the same route as the timeout, ToastService.Hide with this
        // toast's id.
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => HideToast(null, null)));
        builder.AddAttribute(23, "class", "btn-close");
        builder.AddAttribute(24, "data-dismiss", "toast");
        builder.AddAttribute(25, "aria-label", "Close");
        builder.CloseElement();
        builder.CloseElement();

        if (ToastInfo.ShowProgressBar)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "progress");
            builder.AddAttribute(28, "style", "height: 3px");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "progress-bar progress-bar-animated");
            builder.AddAttribute(31, "role", "progressbar");
            builder.AddAttribute(32, "title", "progress-" + ToastInfo.Id);
            // Gives whole seconds for the CSS animation: a Timeout of 10000 becomes "10s", so the
            // bar runs for as long as the timer.
            builder.AddAttribute(33, "style", "width: 100%; animation:progressBar " + (ToastInfo.Timeout / 1000) + "s linear; animation-fill-mode:both;");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "toast-body");
        builder.AddAttribute(36, "onclick", ToastInfo.OnClick);
        // The pointer cursor is shown only when an OnClick handler exists.
        builder.AddAttribute(37, "style", "cursor: " + (ToastInfo.OnClick != null ? "pointer" : "auto"));
        builder.AddContent(38, ToastInfo.Content);
        builder.CloseElement();

        builder.CloseElement();
    }
}
