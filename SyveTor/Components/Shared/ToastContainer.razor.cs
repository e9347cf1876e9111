/*
 * Keeps the page's list of active toasts by subscribing to ToastService's show and hide events,
 * and renders each one as a Toast component inside a fixed top-right container, oldest first.
 * These events can arrive from any thread, for example from a toast's timer, so the dictionary is
 * guarded by _lock and every change asks the renderer to redraw through InvokeAsync.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Services;

namespace SyveTor.Components.Shared;

public class ToastContainer : ComponentBase, IDisposable
{
    private Dictionary<Guid, ToastInfo> Toasts { get; } = new();

    [Inject]
    private ToastService ToastService { get; set; } = default!;

    private object _lock = new();

    protected override void OnInitialized()
    {
        ToastService.OnShow += ShowToast;
        ToastService.OnHide += RemoveToast;
    }

    private void ShowToast(ToastLevel level, RenderFragment content, string heading, Action action)
    {
        // A null content means "clear every toast" rather than "show one".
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

        // Warnings and errors stay for 10 seconds, all other levels for 5; this value becomes the
        // Toast's timer interval and the length of its progress bar.
        switch (toast.Level)
        {
            case ToastLevel.Info or ToastLevel.Success:
                toast.Timeout = 5000;
                break;

            case ToastLevel.Warning or ToastLevel.Error:
                toast.Timeout = 10000;
                break;

            default:
                toast.Timeout = 5000;
                break;
        }

        lock (_lock)
        {
            Toasts.Add(toast.Id, toast);
        }

        _ = InvokeAsync(StateHasChanged);
    }

    private void RemoveToast(Guid id)
    {
        lock (_lock)
        {
            Toasts.Remove(id);
        }

        _ = InvokeAsync(StateHasChanged);
    }

    private void ClearToasts()
    {
        lock (_lock)
        {
            Toasts.Clear();
        }

        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Unsubscribing stops the service from calling into this container after it is disposed.
    /// </summary>
    public void Dispose()
    {
        ToastService.OnShow -= ShowToast;
        ToastService.OnHide -= RemoveToast;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "toast-container");
        builder.AddAttribute(2, "class", "toast-container position-fixed top-0 end-0 p-3");
        builder.AddAttribute(3, "style", "z-index: 2000");
        // Oldest toast first; the toasts are copied under the lock before enumeration.
        ToastInfo[] snapshot;
        lock (_lock)
        {
            snapshot = Toasts.Values.OrderBy(p => p.Time).ToArray();
        }
        foreach (var toast in snapshot)
        {
            builder.OpenComponent<Toast>(4);
            builder.AddComponentParameter(5, "ToastInfo", toast);
            // Keying by the ToastInfo lets the renderer keep each Toast instance, and its running
            // timer, when toasts ahead of it are removed.
            builder.SetKey(toast);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
}
