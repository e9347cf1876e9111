using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using SyveTor.Services;
using SyveTor.Shared.Entities;

namespace SyveTor.Components;

public partial class TokenGrid
{
    /// <summary>
    /// The DevExpress Blazor Grid instance reference.
    /// </summary>
    private DxGrid _grid = null!;

    /// <summary>
    /// Number of items per page.
    /// </summary>
    private const int PAGE_SIZE = 10;

    /// <summary>
    /// Injected service that gives access to the HTTP context.
    /// </summary>
    [Inject]
    private HttpContextService ContextService { get; set; } = default!;

    /// <summary>
    /// Injected toast service for showing notifications.
    /// </summary>
    [Inject]
    private ToastService Toaster { get; set; } = default!;

    /// <summary>
    /// Injected JS interop runtime.
    /// </summary>
    [Inject]
    private IJSRuntime Js { get; set; } = default!;

    /// <summary>
    /// The data loaded from the token service.
    /// </summary>
    private object? Data { get; set; }

    /// <summary>
    /// Stores a newly generated token so that a success alert can display it.
    /// </summary>
    public ApiToken? NewToken { get; set; }

    /// <summary>
    /// Handles a cancel button click – cancels any edit in progress.
    /// </summary>
    private async void OnCancelButtonClick()
    {
        await _grid.CancelEditAsync();
    }

    /// <summary>
    /// Called after the component has been initialized. Loads data from the token service.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    /// <summary>
    /// Loads data from the token service using the current grid page index and updates the component state.
    /// </summary>
    private async Task LoadData()
    {
        // Calculate skip value based on the current page index.
        int skip = (_grid?.PageIndex ?? 0) * PAGE_SIZE;
        // Skip is computed from the grid's current page, so the fetched slice matches that page;
        // before the grid reference exists the page index counts as 0.
        Data = await Service.LoadAllAsync(skip, PAGE_SIZE);
        // Reload makes the grid re-read Data after it has been replaced; the null check covers the
        // call from initialization, when the grid has not rendered yet.
        _grid?.Reload();

        // StateHasChanged goes through InvokeAsync because LoadData also runs after awaits inside
        // async void event handlers.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Handles row insertion (or saving) from the grid.
    /// Only processes the event when the item is new.
    /// </summary>
    /// <param name="e">The row saving event arguments.</param>
    private async void OnRowInserting(GridEditModelSavingEventArgs e)
    {
        // The grid raises this event for edits as well as inserts; only new rows get a token
        // built.
        if (!e.IsNew)
            return;

        try
        {
            await HandleValidSubmit((ApiToken)e.EditModel);
            // This second reload repeats the one inside HandleValidSubmit, which also runs when
            // token creation fails.
            await LoadData();
        }
        catch (Exception exc)
        {
            Toaster.ShowError(exc.Message);
        }
    }

    /// <summary>
    /// Processes the submission of a new API token. Generates a role-based token and resets the grid.
    /// </summary>
    /// <param name="token">The API token entity submitted by the user.</param>
    private async Task HandleValidSubmit(ApiToken token)
    {
        try
        {
            // Assign the generated token value.
            token.Token = await Service.BuildRoleTokenAsync("Api", token.Name, token.IsActive);
            // Keeping the token makes the markup show its value; it stays on screen until another
            // token replaces it.
            NewToken = token;
            // Closing the edit form happens only after the token is built, so a failed build
            // leaves the form open and shows a notification.
            await _grid.CancelEditAsync();
            await LoadData();
        }
        catch (Exception exc)
        {
            Toaster.ShowError(exc.Message);
        }
    }

    /// <summary>
    /// Handles deletion of an API token from the grid.
    /// </summary>
    /// <param name="arg">Event arguments containing the data item.</param>
    private async Task OnDataItemDeleting(GridDataItemDeletingEventArgs arg)
    {
        var item = (ApiToken)arg.DataItem;
        // Errors here are not caught, so a failed delete shows no notification and skips the
        // reload.
        await Service.DeleteAsync(item.Id);
        await LoadData();
    }
}
