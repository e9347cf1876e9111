/*
 * Backs a grid of documents using one database context, created on initialization and disposed
 * with the component. The grid reads through an untracked query over that context. Confirmed
 * deletion removes the selected document through the same context, then rebuilds the data source
 * and reloads the grid. New and edit actions navigate to an edit route, with id 0 for a new
 * document.
 */
using System;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using SyveTor.Components.Shared;
using SyveTor.Data;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;

namespace SyveTor.Components;

public partial class DocumentList : ComponentBase, IDisposable
{
    [Inject] private ToastService Toaster { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }

    private RequestDialog _deleteDialog;
    private DxGrid _grid;
    private ApplicationDbContext _dbContext;

    private object SelectedItem { get; set; }

    private Document SelectedDocument => SelectedItem as Document;

    private GridDevExtremeDataSource<Document> GridDataSource { get; set; }

    protected override void OnInitialized()
    {
        _dbContext = ContextFactory.CreateDbContext();

        CreateDataSource();
    }

    private async Task OnCloseDeleteRequest(bool submit)
    {
        if (!submit)
        {
            return;
        }

        try
        {
            // The grid's rows are untracked, so Remove attaches the selected instance and marks it
            // deleted.
            _dbContext.Documents.Remove(SelectedDocument);
            await _dbContext.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            // Dropping the failed deletion keeps the shared context from retrying it on its next
            // save.
            _dbContext.ChangeTracker.Clear();
            Toaster.ShowError(ex.Message);
            return;
        }
        finally
        {
            // This also runs after the catch block returns, so the grid is refreshed whether the
            // deletion succeeded or failed.
            GridReloadData();
        }
    }

    private void CreateNew()
    {
        NavigationManager.NavigateTo($"/edit/document/0", false);
    }

    private void EditSelected()
    {
        if (SelectedItem == null)
        {
            return;
        }

        NavigationManager.NavigateTo($"/edit/document/{SelectedDocument.Id}", false);
    }

    private void CreateDataSource()
    {
        // Rows read for the grid stay out of the change tracker, so only deletions are tracked.
        var query = _dbContext.Documents.AsNoTracking();
        GridDataSource = new GridDevExtremeDataSource<Document>(query);
    }

    private void GridReloadData()
    {
        CreateDataSource();
        _grid.Reload();
    }

    public void Dispose()
    {
        _dbContext.Dispose();
    }
}
