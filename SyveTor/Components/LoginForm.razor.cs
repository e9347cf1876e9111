/*
 * Backs a login form: it seeds the model's return URL from the query string, then on valid
 * submission passes the model to the parent's OnSubmit callback while a busy flag blocks repeat
 * submits.
 */
using Blazored.FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using SyveTor.Models;

namespace SyveTor.Components;

///<inheritdoc />
public partial class LoginForm
{
    readonly LoginModel _model = new();

    private bool _busy;


    /// <inheritdoc />
    protected override void OnInitialized()
    {
        if (!Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(NavigationManager.ToAbsoluteUri(NavigationManager.Uri).Query).TryGetValue("ReturnUrl", out var url))
        {
            return;
        }

        // A ReturnUrl key that is present but blank falls back to "/"; an absent key returns early
        // and leaves the model's default untouched.
        _model.ReturnUrl = string.IsNullOrWhiteSpace(url.ToString()) ? "/" : url.ToString();
    }

    private async Task OnValidSubmit()
    {
        if (_busy)
        {
            return;
        }

        _model.Error = "";
        _busy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            await OnSubmit.InvokeAsync(_model);
        }
        finally
        {
            // Cleared in finally so that a throwing callback still re-enables submission and the
            // form rerenders.
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }


    [Parameter]
    public EventCallback<LoginModel> OnSubmit { get; set; }

    [Inject] NavigationManager NavigationManager { get; set; }
}
