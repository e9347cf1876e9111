/*
 * Shows print layouts in a grid backed by one database context that lives as long as the
 * component, and acts on the selected row. The context is created at initialization, supplies an
 * untracked query to the grid data source, and is disposed with the component. Edit navigates by
 * the selected layout's Id; a confirmed delete saves, shows any error as a toast, then rebuilds
 * the source and reloads the grid.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;
using SyveTor.Components.Shared;

namespace SyveTor.Components;

public partial class PrintLayoutList : ComponentBase, IDisposable
{
    private RequestDialog? _deleteDialog;
    private ApplicationDbContext _dbContext;
    private DxGrid? _grid;

    [Inject] NavigationManager Nav { get; set; }
    [Inject] ToastService Toaster { get; set; }
    [Inject] IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }

    object SelectedItem { get; set; }
    /// <summary>
    /// Null whenever the selection is not a PrintLayout.
    /// </summary>
    PrintLayout SelectedLayout => SelectedItem as PrintLayout;

    GridDevExtremeDataSource<PrintLayout> GridDataSource { get; set; }

    protected override void OnInitialized()
    {
        _dbContext = ContextFactory.CreateDbContext();
        CreateDataSource();
    }

    void EditSelected()
    {
        if(SelectedItem == null) return;
        Nav.NavigateTo($"/edit/printlayout/{SelectedLayout.Id}");
    }

    async Task OnCloseDeleteRequest(bool submit)
    {
        // A dismissed dialog leaves the grid and context untouched.
        if(!submit) return;
        try
        {
            // The grid query is AsNoTracking, so this attaches the selected entity and marks it
            // deleted; a failed save detaches it again from this long-lived context.
            _dbContext.Remove(SelectedLayout);
            await _dbContext.SaveChangesAsync();

        }catch(Exception ex)
        {
            _dbContext.ChangeTracker.Clear();
            Toaster.ShowError(ex.Message);
        }finally
        {
            GridReloadData();
        }
    }

    void CreateDataSource()
    {
        var data = _dbContext.PrintLayouts
            .AsNoTracking();

        GridDataSource = new GridDevExtremeDataSource<PrintLayout>(data);
    }

    void GridReloadData()
    {
        // A fresh data source wraps a new query over the same context.
        CreateDataSource();
        _grid.Reload();
    }

    public void Dispose()
    {
        _dbContext.Dispose();
    }
}
