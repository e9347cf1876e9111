/*
 * Admin-only page for editing a print layout, reached with or without an Id route segment, with a
 * component-scoped ApplicationDbContext from its base class. Upload callbacks toggle _busy and
 * re-render. Back and New requests record which one is pending in _newRequested, so OnDialogClose
 * can carry it out once the discard-changes dialog is confirmed.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using SyveTor.Components.Shared;
using SyveTor.Data;
using SyveTor.Services;


namespace SyveTor.Components.Pages;


[Authorize(Roles = "Admin")]
[Route("/edit/printlayout")]
[Route("/edit/printlayout/{Id:int}")]
public partial class EditPrintLayoutPage : OwningComponentBase<ApplicationDbContext>
{
    [Parameter] public int Id { get; set; }

    [Inject]
    private ToastService ToastService { get; set; } = null!;
    
    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;
    
    [Inject]
    private IJSRuntime Js { get; set; } = null!;

    private RequestDialog _discardChangesDialog = null!;
    
    private bool _newRequested;

    private bool _busy;
    
    private Task UploadStarted()
    {
        _busy = true;
        // InvokeAsync runs the re-render on the renderer's synchronization context, whatever
        // thread raised the callback.
        return InvokeAsync(StateHasChanged);
    }

    private Task UploadFinished()
    {
        _busy = false;
        return InvokeAsync(StateHasChanged);
    }        
    
    private void OnDialogClose(bool submit)
    {
        // A cancelled dialog leaves the pending request undone.
        if (!submit)
        {
            return;
        }
        
        // _newRequested records which request was pending: true means New, false means Back.
        if (_newRequested)
        {
            NewValueRequest(false);
        }
        else
        {
            BackRequest(false);
        }
    }

    private void BackRequest(bool showDialog)
    {
        _newRequested = false;
        Js.InvokeAsync<String>("history.back");
    }

    private void NewValueRequest(bool showDialog)
    {
        _newRequested = true;
        // Navigates within the running app to this page's Id route with Id 0, without a full page
        // reload.
        NavigationManager.NavigateTo("edit/printlayout/0", forceLoad: false);
    }
}
