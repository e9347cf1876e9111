/*
 * Shows a centered warning that the device process was aborted, then after WaitTime milliseconds
 * (5000 unless set) reports ProcessFinished(true) to the parent. Initialization starts the delay
 * without awaiting it, so the page renders at once while the countdown runs. Dispose cancels the
 * shared CancellationTokenSource, which ends the pending delay so the callback does not fire for a
 * component that is gone.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Components.Shared;
using SyveTor.Localization;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components
{
    public class DeviceAbortModule : ComponentBase, IDisposable
    {
        [Parameter]
        public int WaitTime { get; set; } = 5000;

        [Parameter]
        public EventCallback<bool> ProcessFinished { get; set; }

        private Task? _timerTask;
        private readonly CancellationTokenSource _cancellationTokenSource;

        public DeviceAbortModule()
        {
            _cancellationTokenSource = new CancellationTokenSource();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Stored rather than awaited, since awaiting would hold up initialization for the
            // whole wait; Dispose checks this task later.
            _timerTask = RunTimer();
        }

        private async Task RunTimer()
        {
            try
            {
                await Task.Delay(this.WaitTime, _cancellationTokenSource.Token);
                // Covers a cancel that arrives just as the delay completes without throwing, so a
                // disposed component does not report completion.
                if (_cancellationTokenSource.IsCancellationRequested)
                    return;

                await this.ProcessFinished.InvokeAsync(true);
            }
            catch (TaskCanceledException)
            {
            }
        }

        public void Dispose()
        {
            _cancellationTokenSource.Cancel();
            // Task.Dispose throws for a task that has not completed, so only a finished task is
            // disposed; a pending one ends through the swallowed TaskCanceledException.
            if (_timerTask?.IsCompleted == true)
                _timerTask.Dispose();
        }
        /// <summary>
        /// Fills the viewport height and centers a warning Alert whose heading is the
        /// device_process_aborted text in the cascaded process item's UI culture.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "d-flex vh-100");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "d-flex w-100 justify-content-center align-self-center");

            __builder.OpenComponent<Alert>(4);
            __builder.AddComponentParameter(5, "Level", Alert.AlertLevel.Warning);
            __builder.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(7, "h1");
                __builder2.AddAttribute(8, "class", "display-5 text-center");
                __builder2.AddContent(9, (string)Locale["device_process_aborted", ProcessItem.UiCulture]);
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();

            __builder.CloseElement();
            __builder.CloseElement();
        }

        [CascadingParameter]
        private DeviceProcessItem ProcessItem { get; set; } = default!;

        [Inject]
        private ICulturedStringLocalizer<App> Locale { get; set; } = default!;
    }
}
