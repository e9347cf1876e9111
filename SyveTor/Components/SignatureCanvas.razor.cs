/*
 * Wraps a JavaScript signature canvas that is loaded as a module on the first render. Later calls
 * go through the stored module reference to check whether the drawing is empty, read it or clear
 * it. Submit sends the text after the first comma of the canvas data to the Submitted callback.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using SyveTor.Localization;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

public partial class SignatureCanvas : ComponentBase, IAsyncDisposable
{
    [Parameter] public EventCallback<string> Submitted { get; set; }
    [Parameter] public int Width { get; set; } = 300;
    [Parameter] public int Height { get; set; } = 300;
    [Parameter] public DeviceProcessItem ProcessItem { get; set; }


    [Inject] private IJSRuntime Js { get; set; }
    [Inject] private ILogger<SignatureCanvas> Logger { get; set; }
    [Inject] private ICulturedStringLocalizer<App> Locale { get; set; }

    /// <summary>
    /// Set only after the first render, so SignatureIsEmpty, GetSignatureData, Submit and Clear
    /// depend on that render having finished. DisposeAsync skips the module while it is still null.
    /// </summary>
    private IJSObjectReference? _module;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _module = await Js.InvokeAsync<IJSObjectReference>("import", "./js/site.signature.js");
            await _module.InvokeVoidAsync("SignatureRender");
        }

        await base.OnAfterRenderAsync(firstRender);
    }
    
    public async Task<bool> SignatureIsEmpty()
    {
        return await _module!.InvokeAsync<bool>("SignatureIsEmpty");
    }

    private async Task<string> SignatureGetData() => await _module!.InvokeAsync<string>("SignatureGetData");

    public async Task<string> GetSignatureData()
    {
        var s = await SignatureGetData();

        // Blank data, or data without a comma, gives an empty string. For "header,payload" the
        // result is "payload", the second comma-separated part.
        if (string.IsNullOrWhiteSpace(s)) return "";
        if (!s.Contains(",")) return "";
        return s.Split(",")[1];
    }

    /// <summary>
    /// submit the data of the canvas
    /// </summary>
    public async Task Submit()
    {
        // An empty canvas is only logged as a warning, so Submitted is not raised for it.
        var empty = await SignatureIsEmpty();
        if (empty)
        {
            Logger.LogWarning("Signature: Empty signature was submitted.");
            return;
        }

        var str = (await SignatureGetData()).Split(",")[1];

        // invoke the parent method
        await Submitted.InvokeAsync(str);
    }

    private async void Clear()
    {
        await _module!.InvokeVoidAsync("SignatureClear");
        StateHasChanged();
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            // Disposing the module throws JSDisconnectedException once the circuit is gone. That
            // case is logged as a warning rather than allowed to escape disposal.
            if (_module != null)
                await _module.DisposeAsync();
        }
        catch (JSDisconnectedException e)
        {
            Logger.LogWarning(
                "Dispose '{}', JavaScript interop calls cannot be issued at this time. This is because the circuit has disconnected and is being disposed.",
                nameof(SignatureCanvas));
        }
    }
}
