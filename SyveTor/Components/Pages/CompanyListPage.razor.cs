/*
 * Code-behind for the authorized company list page at /companies. It builds a DevExpress grid data
 * source from a no-tracking company query that includes each company's country, applies the shared
 * filter and projects the rows to list DTOs. It also counts active companies and filtered rows.
 * Toolbar commands open detail or edit pages, show the block or delete dialogs, or rebuild the
 * source. The grid filter and saved layout are kept in the shared grid state provider. The page
 * holds one database context from the factory until it is disposed.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using SyveTor.Components.Shared;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Helpers;
using SyveTor.Shared.Entities;
using SyveTor.Localization;
using SyveTor.Services;
using SyveTor.Shared.Filter;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;
using Mapster;

namespace SyveTor.Components.Pages;

[Authorize]
[Route("/companies")]
public partial class CompanyListPage : ComponentBase, IDisposable
{
    #region Fields
    private RequestDialog? _deleteDialog;
    private bool _showBlockDialog = false;

    /// <summary>
    /// Passed to every soft delete in one batch, then reset to false once the batch ends.
    /// </summary>
    private bool _deleteAllEmployees;
    private ClaimsPrincipal? _identity;
    private int _totalItemCount;
    private int _filteredItemCount;
    /// <summary>
    /// The query handed to the grid runs against this context whenever the grid loads data, so the
    /// context must stay open until Dispose.
    /// </summary>
    private ApplicationDbContext? _dbContext;
    private CompanyRepository? _repository;
    #endregion

    #region Properties
    [Inject] private CompanyService Service { get; set; } = null!;
    [Inject] private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private ToastService ToastService { get; set; } = null!;
    [Inject] private GridStateProvider GridStateProvider { get; set; } = null!;
    private CompanyFilter? Filter => GridStateProvider.CompanyGridData.Filter as CompanyFilter;
    [Inject] private AuthenticationStateProvider AuthState { get; set; } = null!;
    private DxGrid? Grid { get; set; }
    private GridDevExtremeDataSource<CompanyListDto>? GridDataSource { get; set; }

    private CompanyListDto? FirstSelectedItem => Grid!.SelectedDataItems.FirstOrDefault() as CompanyListDto;
    private int SelectedItemsCount => Grid?.SelectedDataItems.Count ?? 0;
    #endregion

    #region Life cycle
    protected override async Task OnInitializedAsync()
    {
        var state = await AuthState.GetAuthenticationStateAsync();
        _identity = state.User;

        _totalItemCount = await Service.CountActiveCompanies();
    }

    /// <summary>
    /// Blazor runs this before OnInitializedAsync, so the data source exists before the first
    /// render even while the auth and count awaits are still pending.
    /// </summary>
    protected override void OnInitialized()
    {
        _dbContext = ContextFactory.CreateDbContext();
        _repository = new CompanyRepository(ContextFactory);
        CreateDataSource();
    }
    #endregion

    #region Grid
    /// <summary>
    /// Rebuilding the source before reloading makes the grid use the current filter and refreshes
    /// the filtered count.
    /// </summary>
    private void GridReloadData()
    {
        CreateDataSource();
        Grid!.Reload();
    }
    private void CreateDataSource()
    {
        // The cast lets the repository's filter take the query, and the Include makes the country
        // available to the DTO projection.
        var query = _dbContext!.Companies.AsNoTracking().Include(p => p.Country) as IQueryable<Company>;
        query = _repository!.ApplyFilter(query, Filter);

        // A synchronous database count runs each time the source is rebuilt.
        _filteredItemCount = query!.Count();
        GridDataSource = new GridDevExtremeDataSource<CompanyListDto>(query.ProjectToType<CompanyListDto>());
    }

    private void ToolItemClick(ToolbarItemClickEventArgs e)
    {
        switch (e.ItemName)
        {
            case "new":
                EditItem(0);
                break;
            case "detail":
                Nav.NavigateTo($"/detail/company/{FirstSelectedItem!.Id}");
                break;
            case "edit":
                EditItem(FirstSelectedItem!.Id);
                break;
            case "block":
                _showBlockDialog = true;
                StateHasChanged();
                break;
            case "delete":
                DeleteSelected();
                break;
            case "refresh":
                GridReloadData();
                break;
        }
        // Runs after every command, including item names that match no case.
        _ = InvokeAsync(StateHasChanged);
    }

    private async Task OnDeleteDialogClose(bool submit)
    {
        if (submit)
        {
            await DeleteAllSelectedItems();
        }
    }

    private void OnRowDoubleClick(GridRowClickEventArgs args)
    {
        // GetRowValue returns an object; null or a non-int becomes 0, and any id below 1 is
        // ignored.
        int id = (args.Grid.GetRowValue(args.VisibleIndex, nameof(CompanyListDto.Id)) as int?) ?? 0;
        if (id < 1)
            return;

        Nav.NavigateTo($"/detail/company/{id}");
    }

    private async Task CloseBlockDialog(bool submit)
    {
        // The dialog is hidden first. A submit reloads the grid with a rebuilt source, while a
        // cancel only re-renders.
        _showBlockDialog = false;
        if (submit)
            GridReloadData();
        else
            await InvokeAsync(StateHasChanged);
    }


    private void DeleteSelected()
    {
        _deleteDialog!.Show();
    }
    /// <summary>
    /// A failure on one company shows its message as a toast and the loop moves on, so the
    /// remaining selected companies are still processed. The selection is cleared and the grid
    /// reloaded only after all of them.
    /// </summary>
    private async Task DeleteAllSelectedItems()
    {
        foreach (CompanyListDto element in Grid!.SelectedDataItems)
        {
            try
            {
                await Service.SoftDeleteAsync(element.Id, _identity!.Identity!.Name!, _deleteAllEmployees);
            }
            catch (Exception ex)
            {
                ToastService.ShowError(ex.Message);
            }
        }
        this._deleteAllEmployees = false;
        Grid.ClearSelection();
        Grid.Reload();
    }

    private void EditItem(int companyId) => Nav.NavigateTo($"/edit/company/{companyId}");

    private Task SaveGridLayout(GridPersistentLayoutEventArgs args)
    {
        // The layout is stored as a JSON string so the page can restore it on a later load.
        GridStateProvider.CompanyGridData.GridLayout = System.Text.Json.JsonSerializer.Serialize(args.Layout);
        return Task.CompletedTask;
    }
    private Task LoadGridLayout(GridPersistentLayoutEventArgs args)
    {
        // If nothing is stored, args.Layout is left as it is and the grid keeps its default
        // layout.
        if (!string.IsNullOrEmpty(GridStateProvider.CompanyGridData.GridLayout))
        {
            try
            {
                args.Layout = JsonSerializer.Deserialize<GridPersistentLayout>(GridStateProvider.CompanyGridData.GridLayout);
            }
            catch (JsonException)
            {
                // Incompatible layout detected - save a new one
                GridStateProvider.CompanyGridData.GridLayout = JsonSerializer.Serialize(args.Layout);
            }
        }
        return Task.CompletedTask;
    }
    #endregion

    /// <summary>
    /// Releases Db Context.
    /// </summary>
    public void Dispose() =>
        _dbContext?.Dispose();
}
