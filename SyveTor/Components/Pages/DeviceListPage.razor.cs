/*
 * Shows an admin-only list of devices in a grid that can be filtered by text, role and location,
 * and lets the user delete or open the selected device. OnInitialized creates one page-lifetime
 * DbContext and a repository. CreateDataSource then builds a projected device query, passes it
 * through the repository filter and wraps it for the grid. Each filter property setter writes into
 * the shared DeviceFilter and calls GridReloadData, which rebuilds the source and reloads the
 * grid. Deletion runs from the dialog through OnDeleteDialogClose to DeleteSelected, which reports
 * the result in a toast.
 */
using MapsterMapper;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using SyveTor.Components.Shared;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Helpers;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Enums;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SyveTor.Components.Pages;

[Authorize(Roles = "Admin")]
public partial class DeviceListPage : IDisposable, IAsyncDisposable
{
    [Inject] private ToastService Toaster { get; set; }
    [Inject] private DeviceService Service { get; set; }
    [Inject] private IJSRuntime JsRuntime { get; set; }
    [Inject] private NavigationManager Nav { get; set; }
    [Inject] private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }
    [Inject] private IMapper Mapper { get; set; }

    /*** Filter ***/
    private readonly DeviceFilter _filter = new();

    private string FilterText
    {
        get => _filter.FilterText;
        // Setting the text rebuilds the whole query instead of filtering rows in memory, so each
        // change makes the grid query the database again.
        set { _filter.FilterText = value; GridReloadData(); }
    }

    private readonly IList<EnumWrapper<DeviceRole>> _deviceRoleValues = EnumWrapper<DeviceRole>.GetValues(true);

    private DeviceRole? DeviceRole
    {
        get => _filter.Role;
        set { _filter.Role = value; GridReloadData(); }
    }

    private IEnumerable<EnumWrapper<DeviceRole>> DeviceRoleValues => _deviceRoleValues;

    private int LocationId
    {
        // A null location in the filter reads as 0, and assigning 0 back stores 0, not null.
        get => _filter.LocationId ?? 0;
        set { _filter.LocationId = value; GridReloadData(); }
    }
    /*** Filter ***/

    private void OnDeleteDialogClose(bool submit)
    {
        // Only a confirmed dialog deletes, and InvokeAsync runs the deletion on the component's
        // dispatcher without awaiting it here.
        if (submit)
            InvokeAsync(DeleteSelected);
    }

    private RequestDialog _deleteDialog;

    private void DeleteRequest()
    {
        _deleteDialog.Show();
    }

    private async Task DeleteSelected()
    {
        try
        {
            // With no row selected nothing is deleted, but the finally block still reloads the
            // grid.
            if (SelectedItem is ListDeviceDto entity)
            {
                var affected = await Service.DeleteAsync(entity.Id);
                // Zero affected rows means no matching device was removed, which is shown as a
                // warning rather than an error.
                if (affected > 0)
                    Toaster.ShowSuccess("Das Gerät wurde gelöscht.");
                else
                    Toaster.ShowWarning("Das Gerät konnte nicht gelöscht werden.");
            }
        }
        catch (Exception ex)
        {
            Toaster.ShowError(ex.Message);
        }
        finally
        {
            GridReloadData();
        }
    }

    private async Task OpenSelected()
    {
        if (SelectedItem is not ListDeviceDto entity)
            return;

        // Calls the browser's window.open to show the device page in a new tab, addressed by the
        // device token rather than its Id.
        await JsRuntime.InvokeVoidAsync("open", $"/device/{entity.Token}", "_blank");
    }

    private ApplicationDbContext _dbContext;
    private DeviceRepository _repository;

    private object SelectedItem { get; set; }
    private GridDevExtremeDataSource<ListDeviceDto> GridDataSource { get; set; }
    private DxGrid _grid;

    protected override void OnInitialized()
    {
        // This context lives as long as the page and backs every query the grid runs; DisposeAsync
        // releases it.
        _dbContext = ContextFactory.CreateDbContext();
        _repository = new(ContextFactory, Mapper);

        CreateDataSource();
    }

    private void CreateDataSource()
    {
        // Projects each device into a list row and flattens its location to just the location
        // name.
        var query = _dbContext.Devices.Include(p => p.Location).Select(p => new ListDeviceDto
        {
            Id = p.Id,
            Name = p.Name,
            Role = p.Role,
            Token = p.Token,
            Location = p.Location.Name,
            LocationId = p.LocationId
        });

        query = _repository.ApplyFilter(query, _filter);

        GridDataSource = new(query);
    }

    private void GridReloadData()
    {
        CreateDataSource();

        // Reload makes the grid fetch from the newly assigned source, so the grid must already be
        // rendered for _grid to be set.
        _grid.Reload();
    }

    public async ValueTask DisposeAsync()
    {
        if (_dbContext is not null)
            await _dbContext.DisposeAsync();

        if (_grid is not null)
            await _grid.DisposeAsync();
    }

    public void Dispose()
    {
    }
}
