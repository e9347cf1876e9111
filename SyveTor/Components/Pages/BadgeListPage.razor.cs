/*
 * A Blazor page that lists badges in a DevExpress grid, driven by an EF Core query that is
 * filtered by a BadgeFilter and projected to BadgeListDto with Mapster. Blazor runs OnInitialized
 * first, which creates a page-owned DbContext and the grid data source. OnInitializedAsync then
 * loads the user's allowed location ids and subscribes to filter changes, each of which rebuilds
 * the query and reloads the grid. Dialog callbacks add, print, revoke or delete badges through
 * injected services and act only when submit is true.
 */
using Mapster;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using SyveTor.Components.Shared;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Helpers;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.Results;
using SyveTor.Shared.TransferObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Blazor;
using System.Security.Claims;

namespace SyveTor.Components.Pages;

[Authorize(Policy = "CanViewBadgeList")]
public partial class BadgeListPage : ComponentBase, IDisposable
{    
    private ClaimsPrincipal _currentUser;

    private readonly BadgeFilter _filter = new BadgeFilter();

    private RequestDialog _requestDialog;
    private RequestDialog _addBadgeDialog;
    private RequestDialog _printBadgeDialog;
    private RequestDialog _deleteBadgeDialog;
    private string _addBadgeValue = "";
    /// <summary>
    /// This context lives as long as the page because the grid runs its query lazily against it;
    /// Dispose releases it.
    /// </summary>
    private ApplicationDbContext _dbContext;
    private DxGrid _grid;
    private int _printBadgeLayout;

    #region inject
    [Inject]
    private BadgeService Service { get; set; }

    [Inject]
    private ToastService Toast { get; set; }

    [Inject]  
    private LocationService LocationService { get; set; }

    [Inject]
    private AuthenticationStateProvider AuthState { get; set; }

    [Inject]    
    private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }

    [Inject]
    private JobService JobService { get; set; }

    #endregion    

    private object SelectedItem { get; set; }

    private BadgeListDto SelectedBadge => SelectedItem as BadgeListDto;

    private List<int> AllowedLocations { get; set; }

    protected override async Task OnInitializedAsync()
    {        
        var authState = await AuthState.GetAuthenticationStateAsync();
        _currentUser = authState.User;

        var locations = await LocationService.LoadSelectAsync(_currentUser);
        AllowedLocations = locations.Select(a => a.Id).ToList();

        _filter.PropertyChanged += OnFilterChanged;

        await base.OnInitializedAsync();
    }

    void OnFilterChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        GridReloadData();
    }

    private bool CheckAllowedLocation(int? locationId)
    {
        // An empty list allows nothing, and a null location is checked as 0, so it passes only if
        // 0 is in the list.
        return AllowedLocations.Any() && AllowedLocations.Contains(locationId ?? 0);
    }

    private bool SelectedItemIsRevocable
    {
        get
        {
            // A badge counts as revocable only when it is both active and reusable; with no
            // selection the result is false.
            if (SelectedBadge?.IsActive ?? false)
            {
                return SelectedBadge?.IsReusable ?? false;
            }

            return false;
        }
    }

    private async Task RemoveReusableBadge(bool submit)
    {
        if (!submit) return;
        if (!SelectedItemIsRevocable) return;

        var result = await Service.RevokeBadge(SelectedBadge.Id, false);
        if (result.IsSuccess)
        {
            GridReloadData();
            Toast.ShowSuccess("Der Ausweis wurde der Person entzogen.");
        }
        else
        {
            Toast.ShowError(result.Message);
        }
    }

    private GridDevExtremeDataSource<BadgeListDto> GridDataSource { get; set; }

    protected override void OnInitialized()
    {
        _dbContext = this.ContextFactory.CreateDbContext();
        CreateDataSource();
    }

    private void CreateDataSource()
    {        
        // Nothing runs here: the grid runs the composed query when it needs data.
        var badges = _dbContext.Badges
            .Include(p => p.Attendee)
                .ThenInclude(p => p.Event)
            .Include(p => p.Person);

        var query = BadgeRepository.ApplyFilter(badges, _filter)
            .ProjectToType<BadgeListDto>();

        GridDataSource = new GridDevExtremeDataSource<BadgeListDto>(query);
    }

    private void GridReloadData()
    {        
        // Rebuilding the source picks up the current filter values before reloading. _grid is
        // bound from the markup, so it must exist before the first filter change.
        CreateDataSource();
        _grid.Reload();
    }

    private async Task AddBadge(bool submit)
    {
        if (!submit) return;
        if (string.IsNullOrEmpty(_addBadgeValue)) return;

        // For example, "A1;;B2" splits into "A1", "" and "B2". The empty entry is skipped, and the
        // others are trimmed and created one after another. Results are not checked, and the grid
        // reloads regardless.
        if(_addBadgeValue.Contains(';'))
        {
            var values = _addBadgeValue.Split(';');
            foreach (var value in values)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    await Service.CreateNewBadge(value.Trim());
                }
            }
        }
        else
        {
            await Service.CreateNewBadge(_addBadgeValue.Trim());
        }        

        _addBadgeValue = "";

        GridReloadData();
    }

    private async Task PrintBadge(bool submit)
    {
        if (!submit) return;
        
        // This needs a selected badge, since SelectedBadge is dereferenced without a check.
        await JobService.AddBadgeJob(SelectedBadge.Id, 0, _printBadgeLayout);       
    }

    private async Task DeleteBadge(bool submit)
    {
        if (!submit) return;

        // Deletion is keyed by badge number, not id. Even on failure the grid reloads, but the
        // data source is not rebuilt.
        var result = await Service.DeleteReusableBadge(SelectedBadge.BadgeNumber);

        if(!result.IsSuccess)
        {
            Toast.ShowError(result.Message);
        }

        _grid.Reload();
    }

    public void Dispose()
    {
        // Unsubscribing stops later filter changes from reloading the grid of a disposed page.
        _filter.PropertyChanged -= OnFilterChanged;
        _dbContext?.Dispose();
    }
}
