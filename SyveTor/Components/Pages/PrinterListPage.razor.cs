/*
 * Lists printers in a DevExpress grid for admins and superusers. At initialization it creates one
 * database context kept for the page's lifetime, builds a no-tracking printer query narrowed by
 * the repository from the current filter, and wraps it in a grid data source. Each property change
 * on the filter rebuilds the data source and reloads the grid. Dispose removes the filter
 * subscription, while DisposeAsync releases the context and the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using DevExpress.Blazor;
using DevExpress.Data.Filtering;
using DevExpress.Data.Linq;
using DevExpress.Data.Linq.Helpers;
using IdentityManagement.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using SyveTor.Components.Shared;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Helpers;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Enums;
using SyveTor.Shared.Filter;

namespace SyveTor.Components.Pages;

[Authorize(Roles = $"{Roles.Admin},{Roles.Superuser}")]
[Route("/printers")]
public partial class PrinterListPage : ComponentBase, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Its PropertyChanged event drives every grid reload after initialization.
    /// </summary>
    private readonly PrinterFilter _filter = new();
    private readonly IList<EnumWrapper<PrinterType>> _printerTypeValues = EnumWrapper<PrinterType>.GetValues(true);

    /// <summary>
    /// The grid data source wraps a deferred query over this context, so the context must outlive
    /// every query the grid runs and is disposed only with the page.
    /// </summary>
    private ApplicationDbContext _dbContext;
    private PrinterRepository _repository;
    private DxGrid _grid;

    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }

    private IEnumerable<EnumWrapper<PrinterType>> PrinterTypeValues => _printerTypeValues;
    private GridDevExtremeDataSource<Printer> GridDataSource { get; set; }
    private object SelectedItem { get; set; }

    protected override void OnInitialized()
    {
        _dbContext = ContextFactory.CreateDbContext();
        // The repository receives the factory, while here it is used only to apply the filter to a
        // query built on the page's own context.
        _repository = new PrinterRepository(ContextFactory);

        CreateDataSource();
        // Subscribed after the first data source exists, so a filter change always has something
        // to replace.
        _filter.PropertyChanged += FilterChanged;
    }

    private void FilterChanged(object sender, PropertyChangedEventArgs e)
    {
        GridReloadData();
    }

    private void CreateDataSource()
    {
        // No tracking, since the grid only reads the rows.
        var query = _dbContext.Printer.AsNoTracking();
        query = _repository.ApplyFilter(query, _filter);

        // Each call replaces the previous data source, and the filter's values at this point are
        // the ones applied.
        GridDataSource = new GridDevExtremeDataSource<Printer>(query);
    }

    private void GridReloadData()
    {
        CreateDataSource();
        // Reload makes the grid fetch again from the data source just built.
        _grid.Reload();
    }

    public async ValueTask DisposeAsync()
    {
        if (_dbContext is not null)
        {
            await _dbContext.DisposeAsync();
        }
        if (_grid is not null)
        {
            await _grid.DisposeAsync();
        }
    }

    public void Dispose()
    {
        // Removing the handler stops the filter from calling back into a disposed page.
        _filter.PropertyChanged -= FilterChanged;
    }
}
