/*
 * Keeps the visible toasts keyed by id. It subscribes to the ToastService show and hide events on
 * initialization and unsubscribes on dispose. A show event adds a toast with a level-based
 * timeout, a hide event removes one by id, and every change schedules a re-render through
 * InvokeAsync, since events can arrive off the render thread.
 */
using Microsoft.AspNetCore.Components;
using SyveTor.Services;
using System;
using System.Collections.Generic;

namespace SyveTor.Components
{
    public partial class ToastContainer : ComponentBase, IDisposable
    {
        private readonly Dictionary<Guid, ToastInfo> Toasts = new();
        /// <summary>
        /// The lock guards Toasts because a toast's timer can raise a hide event while another
        /// thread shows a new toast.
        /// </summary>
        private readonly object _lock = new();

        [Inject] private ToastService ToastService { get; set; } = default!;

        protected override void OnInitialized()
        {
            ToastService.OnShow += ShowToast;
            ToastService.OnHide += RemoveToast;
        }

        private void ShowToast(ToastLevel level, RenderFragment content, string heading, Action? action)
        {
            // A null content is treated as a request to clear all toasts rather than to add one.
            if (content == null)
            {
                ClearToasts();
                return;
            }

            var toast = new ToastInfo(content)
            {
                ShowProgressBar = true,
                Level = level
            };

            // Warning and Error toasts stay for 10000 ms and the others for 5000 ms, which Toast
            // uses as its timer interval.
            if ((level == ToastLevel.Warning) || (level == ToastLevel.Error))
                toast.Timeout = 10000;
            else
                toast.Timeout = 5000;

            lock (_lock) Toasts.Add(toast.Id, toast);

            // InvokeAsync moves StateHasChanged onto the renderer's context, and the returned task
            // is not awaited.
            InvokeAsync(StateHasChanged);
        }

        private void RemoveToast(Guid id)
        {
            lock (_lock) Toasts.Remove(id);
            InvokeAsync(StateHasChanged);
        }

        private void ClearToasts()
        {
            lock (_lock) Toasts.Clear();
            InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            ToastService.OnShow -= ShowToast;
            ToastService.OnHide -= RemoveToast;
        }
    }
}
