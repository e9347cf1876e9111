/*
 * Admin-only page for editing a device, reached with or without a numeric id. The back and
 * new-device handlers record which kind of request was made before navigating. When the
 * discard-changes dialog closes with submit, the recorded request is replayed.
 */
using DevExpress.Blazor;
using IdentityManagement.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using SyveTor.Components.Shared;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components.Pages;

[Authorize(Roles = $"{Roles.Admin}")]
[Route("/edit/device")]
[Route("/edit/device/{id:int}")]
public partial class EditDevicePage
{
    private RequestDialog _discardChangesDialog;
    /// <summary>
    /// Remembers whether the pending request was for a new device (true) or a return to the list
    /// (false), so OnDialogClose can repeat the right one.
    /// </summary>
    private bool _newRequested;

    [Parameter]
    public int Id { get; set; }

    [Inject]
    private ToastService Toaster { get; set; }
    [Inject]
    private NavigationManager Nav { get; set; }

    private void BackRequest(bool showDialog)
    {
        _newRequested = false;
        Nav.NavigateTo("/devices");
    }
    private void NewValueRequest(bool showDialog)
    {
        _newRequested = true;
        // The relative URL resolves against the app's base URI, and id 0 in the route opens the
        // page for a new device.
        Nav.NavigateTo("edit/device/0");
    }

    /// <summary>
    /// Closing without submit does nothing, so the user stays on the page with their edits.
    /// </summary>
    private void OnDialogClose(bool submit)
    {
        if (submit)
        {
            if (_newRequested)
            {
                NewValueRequest(false);
            }
            else
            {
                BackRequest(false);
            }
        }
    }
}
