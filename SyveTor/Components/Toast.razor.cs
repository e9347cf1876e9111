/*
 * Renders a single toast. When the toast is initialized with a timeout, a one-shot timer starts,
 * and when it expires it asks the injected ToastService to hide the toast by its id. Each time
 * parameters are set, the toast level is mapped to a heading and CSS classes. Dispose releases the
 * timer. ToastInfo and ToastService must be set before initialization, because both are
 * dereferenced without null checks.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Services;
using System;
using System.Timers;

namespace SyveTor.Components
{
    public partial class Toast : ComponentBase, IDisposable
    {
        private System.Timers.Timer? _timer;

        [Inject] public ToastService? ToastService { get; set; }

        [Parameter] public ToastInfo? ToastInfo { get; set; }
        private string Heading { get; set; } = default!;
        private string? TextCssClass { get; set; }
        private string? BackgroundCssClass { get; set; }
        private string? IconCssClass { get; set; }

        protected override void OnInitialized()
        {
            // Without a timeout no timer is created, so the toast stays until something else hides
            // it, and Dispose tolerates the null timer.
            if (!ToastInfo!.Timeout.HasValue)
                return;

            _timer = new System.Timers.Timer
            {
                AutoReset = false,
                Interval = ToastInfo!.Timeout!.Value
            };
            _timer.Elapsed += HideToast;
            _timer.Start();
        }

        protected override void OnParametersSet()
        {
            BuildToastSettings(ToastInfo!);
        }

        private void BuildToastSettings(ToastInfo info)
        {
            // A level with no matching case leaves the CSS classes and Heading at their previous
            // or default values.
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
            }
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread rather than the renderer's context, and this
        /// handler only calls the service.
        /// </summary>
        private void HideToast(object? sender, ElapsedEventArgs? args)
        {
            ToastService!.Hide(ToastInfo!.Id);
        }

        public void Dispose()
        {
            // Disposing the timer stops further Elapsed events for a toast that has been removed.
            _timer?.Dispose();
        }
    }
}
