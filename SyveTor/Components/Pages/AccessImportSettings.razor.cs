/*
 * Shows a Salto system key and license status and starts an access import from a Blazor page. On
 * initialization it subscribes to the import provider's running-state event and queries the plugin
 * on a background thread, re-rendering when results arrive. Disposal unsubscribes and cancels the
 * shared token.
 */
using SyveTor.Shared.Entities;
using Microsoft.AspNetCore.Components;
using SyveTor.Shared.States;
using SyveTor.SALTOPlugin;
using System.Threading;
using SyveTor.Shared.Results;

namespace SyveTor.Components.Pages;

public partial class AccessImportSettings : ComponentBase, IDisposable
{
    [Inject]
    protected AccessImportStateProvider AccessImport { get; set; }

    [Parameter]
    public SyveTor.Shared.Entities.AccessSettings Settings { get; set; }

    private string _activationStatus = "";
    private string _systemKey = "?";        

    private CancellationTokenSource _cancellationTokenSource;

    protected override async Task OnInitializedAsync()
    {
        _cancellationTokenSource = new CancellationTokenSource();

        AccessImport.RunningStateChanged += OnRunningStateChanged;

        await GetActivationStatus(_cancellationTokenSource.Token);
    }

    private void OnRunningStateChanged(object sender, bool running)
    {
        // The event may be raised off the renderer's thread, so the re-render is dispatched
        // through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    private Task GetActivationStatus(CancellationToken ct)
    {
        // Plugin calls run on the thread pool so initialization does not block rendering; the
        // token only prevents work that has not yet started.
        return Task.Run(() =>
        {
            SaltoPlugin saltoPlugin = new SaltoPlugin(Settings.ActivationCode, Settings.SaltoHost, Settings.SaltoPort, false);
            _systemKey = saltoPlugin.GetSystemKey();
            Result licenseResult = saltoPlugin.IsLicensed();
            _activationStatus = licenseResult.Message;
            InvokeAsync(StateHasChanged);
        }, ct);
    }

    private void OnImportClicked()
    {
        if (AccessImport.IsRunning) return;

        AccessImport.Start();
    }

    public void Dispose()
    {
        // Unsubscribing keeps the provider from holding and calling back into a disposed
        // component.
        AccessImport.RunningStateChanged -= OnRunningStateChanged;
        DisposeTask();
    }

    private void DisposeTask()
    {
        _cancellationTokenSource.Cancel();
    }
}
