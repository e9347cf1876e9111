/*
 * Admin-only page that edits access records in a DevExpress grid and saves a typed access settings
 * object. On initialization it loads the settings, opens one database context for the page's
 * lifetime and builds the grid's data source over access rows. The grid's save and delete handlers
 * change rows through that shared context, then rebuild the source and reload the grid. Dispose
 * releases the context.
 */
using DevExpress.Blazor;
using FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Helpers;
using SyveTor.Services;
using SyveTor.Services.Settings;
using SyveTor.Shared.Entities;

namespace SyveTor.Components.Pages
{
    [Authorize(Roles = "Admin")]
    public partial class AccessSettings : ComponentBase, IDisposable
    {
        private readonly IEnumerable<string> _flagTypes = ["Door", "Zone", "Group"];

        [Inject] ToastService Toaster { get; set; }
        [Inject] IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }
        [Inject] SettingsService SettingsService { get; set; }
        /// <summary>
        /// One context shared by every handler on this page, so tracked entities and pending
        /// changes carry over between calls until cleared or disposed.
        /// </summary>
        private ApplicationDbContext _dbContext;

        private DxGrid _grid;
        private Settings<SyveTor.Shared.Entities.AccessSettings> _settings;
        private bool IsContainerLoaded { get; set; }
        Access SelectedAccess => SelectedItem as Access;
        object SelectedItem { get; set; }
        private GridDevExtremeDataSource<Access> GridDataSource { get; set; }
        protected override void OnInitialized()
        {
            _settings = SettingsService.GetSettings<SyveTor.Shared.Entities.AccessSettings>();
            IsContainerLoaded = true;
            _dbContext = ContextFactory.CreateDbContext();
            CreateDataSource();
        }
        void CreateDataSource()
        {
            // Include loads each row's Location together with it.
            IQueryable<Access> accessQuery = _dbContext.Access.Include(p => p.Location);
            GridDataSource = new GridDevExtremeDataSource<Access>(accessQuery);
        }
        void GridReloadData()
        {
            CreateDataSource();
            _grid.Reload();
        }
        async Task OnEditModelSaving(GridEditModelSavingEventArgs e)
        {
            var editModel = (Access)e.EditModel;
            // New rows start blank; for edits the stored entity is looked up by Id, and if it no
            // longer exists the handler returns without saving or reloading.
            var entity = e.IsNew ? new Access() : await _dbContext.Access.FindAsync(editModel.Id);
            if (entity is null) return;

            // Only these four fields are copied, so other stored properties keep their values.
            entity.Name = editModel.Name;
            entity.LocationId = editModel.LocationId;
            entity.Flag = editModel.Flag;
            entity.RefNo = editModel.RefNo;


            try
            {
                if (e.IsNew)
                    await _dbContext.AddAsync(entity);

                await _dbContext.SaveChangesAsync();

            }
            catch (Exception ex)
            {
                Toaster.ShowError(ex.Message);
                // Clearing the tracker drops the failed changes so the next SaveChangesAsync on
                // the shared context doesn't try them again.
                _dbContext.ChangeTracker.Clear();
            }

            // Runs after success and failure alike, so the grid shows what is actually stored.
            GridReloadData();
        }
        async Task OnDataItemDeleting(GridDataItemDeletingEventArgs e)
        {
            var item = await _dbContext.Access.FindAsync((e.DataItem as Access)?.Id);
            // Nothing is removed or reloaded if no row with that Id is found.
            if (item is null) return;
            _dbContext.Remove(item);
            await _dbContext.SaveChangesAsync();
            GridReloadData();
        }

        private async Task Save(MouseEventArgs args)
        {
            try
            {
                await SettingsService.UpdateSettingsAsync(_settings);
                // Shown only once the update has completed without throwing.
                Toaster.ShowSuccess("Einstellungen gespeichert!");
            }
            catch (Exception ex)
            {
                Toaster.ShowError(ex.Message);
            }
        }
        public void Dispose()
        {
            // Null-conditional because the context exists only after OnInitialized has run.
            _dbContext?.Dispose();
        }
    }
}
