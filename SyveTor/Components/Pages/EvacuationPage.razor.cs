/*
 * Page at /evacuation, for signed-in users only, that asks the presence service for an
 * evacuation-list report for the chosen location, optionally by mail. It opens the returned file
 * in a new browser tab, showing a busy state and toast messages around the request.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using SyveTor.Services;

namespace SyveTor.Components.Pages;

[Authorize]
[Route("/evacuation")]
public partial class EvacuationPage
{
    private int _locationId;
    private bool _busy;

    [Inject] private IJSRuntime Js { get; set; }
    [Inject] private PresenceService PresenceService { get; set; }
    [Inject] private ToastService ToastService { get; set; }

    private async Task GenerateReportAsync(bool sendmail = false)
    {
        _busy = true;
        // Re-render before the await so the busy state shows while the report is built.
        await InvokeAsync(StateHasChanged);

        try
        {
            var file = await PresenceService.GenerateReport("default_evacuation_list", sendmail, _locationId);

            if (!string.IsNullOrEmpty(file))
            {
                ToastService.ShowSuccess("Report wurde erstellt");
                // Clear busy and re-render before opening the tab, so the page leaves its busy
                // state first.
                _busy = false;
                await InvokeAsync(StateHasChanged);
                await Js.InvokeVoidAsync("open", file, "_blank");
            }
        }
        catch (Exception exception)
        {
            // Cancelled tasks get no error toast, but busy is still cleared.
            if (exception is not TaskCanceledException)
            {
                ToastService.ShowError(exception.Message);
            }
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }
}
