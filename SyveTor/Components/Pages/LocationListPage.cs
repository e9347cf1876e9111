/*
 * An admin-only Blazor page that lists locations in a DevExpress grid, reading from the database
 * context owned by the component, and lets users create, edit and delete them from a toolbar. The
 * render tree wires the toolbar buttons to grid actions. The grid's save and delete events go to
 * OnEditModelSaving and OnDataItemDeleting, which change a tracked entity and save it, or detach
 * it and show a toast if saving fails. Both paths end in GridReloadData, which rebuilds the data
 * source over the same context and reloads the grid. The selected row is kept in SelectedItem and
 * decides which toolbar buttons are enabled.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using SyveTor.Components.Shared;
using SyveTor.Data;
using SyveTor.Helpers;
using SyveTor.Services;
using SyveTor.Shared.Entities;

namespace SyveTor.Components.Pages
{
    [Authorize(Roles = "Admin")]
    [Route("/locations")]
    public class LocationListPage : OwningComponentBase<ApplicationDbContext>
    {
        /// <summary>
        /// Assigned by the reference capture at the end of BuildRenderTree, so it is only usable
        /// after the first render; the toolbar handlers and GridReloadData depend on that.
        /// </summary>
        DxGrid _grid = null!;

        [Inject]
        ToastService Toaster { get; set; } = default!;

        /// <summary>
        /// Holds the grid's current selection, written only by the SelectedDataItemChanged
        /// callback; the Edit button is enabled only while it is non-null.
        /// </summary>
        object SelectedItem { get; set; } = null!;
        /// <summary>
        /// Null both when nothing is selected and when the selection is not a Location, which keeps
        /// the Delete button disabled.
        /// </summary>
        Location? SelectedLocation => SelectedItem as Location;
        
        /// <summary>
        /// Wraps an IQueryable, so the grid's data requests are evaluated against the database
        /// query rather than a loaded list.
        /// </summary>
        GridDevExtremeDataSource<Location> GridDataSource { get; set; } = null!;

        protected override void OnInitialized()
        {
            CreateDataSource();
        }

        void CreateDataSource()
        {
            // Service is the ApplicationDbContext owned by this component for its lifetime; no
            // query runs here, only when the grid asks for data.
            IQueryable<Location> data = Service.Locations.AsQueryable();
            GridDataSource = new GridDevExtremeDataSource<Location>(data);
        }

        void GridReloadData()
        {
            // A fresh data source is created first and reaches the grid through the Data parameter
            // on the next render; Reload then makes the grid request its rows again.
            CreateDataSource();
            _grid.Reload();
        }

        async Task OnEditModelSaving(GridEditModelSavingEventArgs e)
        {
            // The grid edits a separate edit model. For an existing row, the tracked entity is
            // loaded by Id and the nine fields below are copied onto it. If the row no longer
            // exists, FindAsync yields null and the method returns without saving or reloading.
            var editModel = (Location)e.EditModel;
            var item = e.IsNew ? new Location() : await Service.Locations.FindAsync(editModel.Id);
            if (item is null)
                return;

            item.Name = editModel.Name;
            item.ShortName = editModel.ShortName;
            item.DefaultPrinterId = editModel.DefaultPrinterId;
            item.IsDefault = editModel.IsDefault;
            item.Address = editModel.Address;
            item.City = editModel.City;
            item.CountryId = editModel.CountryId;
            item.ZipCode = editModel.ZipCode;
            // ClientId arrives already set to 1 by the EditFormTemplate, for both new and existing
            // rows.
            item.ClientId = editModel.ClientId;

            try
            {
                // Only new entities need Add; an entity from FindAsync is already tracked, so
                // SaveChangesAsync picks up the copied property changes.
                if (e.IsNew)
                    await Service.AddAsync(item);
                await Service.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the user; the rejected entity is detached
                // from the context, so a later SaveChangesAsync does not retry it.
                Service.Entry(item).State = EntityState.Detached;
                Toaster.ShowError(ex.Message);
            }

            // Runs after success and after failure alike, so the grid reflects what the database
            // actually holds after a rejected save.
            GridReloadData();
        }

        async Task OnDataItemDeleting(GridDataItemDeletingEventArgs e)
        {
            // The row's Id is used to load the tracked entity. If none is found, nothing is
            // removed and the grid is not reloaded.
            var item = await Service.Locations.FindAsync((e.DataItem as Location)?.Id);
            if (item is null)
                return;

            Service.Remove(item);
            // As with saving, a failing delete is shown as a notification and the entity is
            // detached, so it is not deleted again by a later SaveChangesAsync.
            try
            {
                await Service.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                Service.Entry(item).State = EntityState.Detached;
                Toaster.ShowError(ex.Message);
            }
            GridReloadData();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The integer sequence numbers are fixed per call site and are what Blazor diffs on,
            // so each must stay a unique constant in source order.
            builder.OpenComponent<PageHeader>(0);
            builder.AddComponentParameter(1, "Title", "Standorte");
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\r\n\r\n\r\n");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "mb-2 d-flex justify-content-between align-items-center");
            builder.OpenComponent<DxToolbar>(5);
            builder.AddComponentParameter(6, "ItemRenderStyleMode", ToolbarRenderStyleMode.Contained);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<DxToolbarItem>(8);
                toolbar.AddComponentParameter(9, "Text", "Neu");
                toolbar.AddComponentParameter(10, "BeginGroup", true);
                toolbar.AddComponentParameter(11, "RenderStyle", ButtonRenderStyle.Primary);
                toolbar.AddComponentParameter(12, "IconCssClass", "fas fa-plus");
                // Opens the grid's edit form for a new row; saving it raises EditModelSaving with
                // IsNew true.
                toolbar.AddComponentParameter(13, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this,
                    (ToolbarItemClickEventArgs _) => _grid.StartEditNewRowAsync()));
                toolbar.CloseComponent();
                toolbar.AddMarkupContent(14, "\r\n\r\n        ");

                toolbar.OpenComponent<DxToolbarItem>(15);
                toolbar.AddComponentParameter(16, "Text", "Bearbeiten");
                toolbar.AddComponentParameter(17, "Enabled", SelectedItem != null);
                toolbar.AddComponentParameter(18, "RenderStyle", ButtonRenderStyle.Secondary);
                toolbar.AddComponentParameter(19, "IconCssClass", "fas fa-pen");
                toolbar.AddComponentParameter(20, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this,
                    (ToolbarItemClickEventArgs _) => _grid.StartEditDataItemAsync(SelectedItem)));
                toolbar.CloseComponent();
                toolbar.AddMarkupContent(21, "\r\n\r\n        ");

                toolbar.OpenComponent<DxToolbarItem>(22);
                toolbar.AddComponentParameter(23, "Text", "Löschen");
                var selectedLocation = SelectedLocation;
                // Deletion is offered only for a selected location whose IsDefault is false;
                // OnDataItemDeleting itself does not check IsDefault.
                toolbar.AddComponentParameter(24, "Enabled", selectedLocation != null && !selectedLocation.IsDefault);
                toolbar.AddComponentParameter(25, "RenderStyle", ButtonRenderStyle.Secondary);
                toolbar.AddComponentParameter(26, "IconCssClass", "fas fa-trash");
                toolbar.AddComponentParameter(27, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this,
                    (ToolbarItemClickEventArgs _) => { _grid.ShowDataItemDeleteConfirmation(SelectedItem); }));
                toolbar.CloseComponent();
                toolbar.AddMarkupContent(28, "\r\n\r\n        ");

                toolbar.OpenComponent<DxToolbarItem>(29);
                toolbar.AddComponentParameter(30, "Text", "");
                toolbar.AddComponentParameter(31, "Tooltip", "Aktualisieren");
                toolbar.AddComponentParameter(32, "BeginGroup", true);
                toolbar.AddComponentParameter(33, "IconCssClass", "fas fa-sync");
                // Manual refresh uses the same rebuild-and-reload path as after saves and deletes.
                toolbar.AddComponentParameter(34, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, GridReloadData));
                toolbar.AddComponentParameter(35, "RenderStyle", ButtonRenderStyle.Secondary);
                toolbar.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n\r\n\r\n");

            builder.OpenComponent<DxGrid>(37);
            builder.AddComponentParameter(38, "id", "location-grid");
            builder.AddComponentParameter(39, "Data", GridDataSource);
            builder.AddComponentParameter(40, "EditModelSaving", EventCallback.Factory.Create<GridEditModelSavingEventArgs>(this, OnEditModelSaving));
            builder.AddComponentParameter(41, "DataItemDeleting", EventCallback.Factory.Create<GridDataItemDeletingEventArgs>(this, OnDataItemDeleting));
            builder.AddComponentParameter(42, "SelectionMode", GridSelectionMode.Single);
            builder.AddComponentParameter(43, "AllowSelectRowByClick", true);
            builder.AddComponentParameter(44, "KeyFieldName", "Id");
            builder.AddComponentParameter(45, "ShowFilterRow", false);
            builder.AddComponentParameter(46, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
            builder.AddComponentParameter(47, "ShowSearchBox", true);
            builder.AddComponentParameter(48, "PagerNavigationMode", PagerNavigationMode.NumericButtons);
            builder.AddComponentParameter(49, "PageSizeSelectorVisible", true);
            builder.AddComponentParameter(50, "PageSizeSelectorAllRowsItemVisible", false);
            // Offered page sizes come from ComponentsSettings.DefaultPageSizes; the grid starts
            // with 10 rows per page, and the all-rows option is hidden.
            builder.AddComponentParameter(51, "PageSizeSelectorItems", ComponentsSettings.DefaultPageSizes);
            builder.AddComponentParameter(52, "PageSize", 10);
            // Selection is bound both ways. The grid reports changes through the callback below,
            // and because it is an EventCallback on this component, the page re-renders
            // afterwards, so the toolbar's enabled states follow the selection.
            builder.AddComponentParameter(53, "SelectedDataItem", SelectedItem);
            builder.AddComponentParameter(54, "SelectedDataItemChanged", EventCallback.Factory.Create<object>(this,
                (object value) => { SelectedItem = value; }));
            builder.AddAttribute(55, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<DxGridSelectionColumn>(56);
                columns.AddComponentParameter(57, "Width", "4%");
                columns.CloseComponent();
                columns.AddMarkupContent(58, "\r\n        ");

                columns.OpenComponent<DxGridDataColumn>(59);
                columns.AddComponentParameter(60, "FieldName", "ShortName");
                columns.AddComponentParameter(61, "Caption", "Kürzel");
                columns.AddComponentParameter(62, "Width", "10%");
                columns.CloseComponent();
                columns.AddMarkupContent(63, "\r\n        ");

                columns.OpenComponent<DxGridDataColumn>(64);
                columns.AddComponentParameter(65, "FieldName", "Name");
                columns.AddComponentParameter(66, "Caption", "Name");
                columns.CloseComponent();
                columns.AddMarkupContent(67, "\r\n        ");

                columns.OpenComponent<DxGridDataColumn>(68);
                columns.AddComponentParameter(69, "FieldName", "ZipCode");
                columns.AddComponentParameter(70, "Caption", "PLZ");
                columns.AddComponentParameter(71, "Width", "15%");
                columns.CloseComponent();
                columns.AddMarkupContent(72, "\r\n        ");

                columns.OpenComponent<DxGridDataColumn>(73);
                columns.AddComponentParameter(74, "FieldName", "City");
                columns.AddComponentParameter(75, "Caption", "Stadt");
                columns.AddComponentParameter(76, "Width", "15%");
                columns.CloseComponent();
            }));
            // Expanding a row shows the full location in FormLayout_Location with ReadOnly set, so
            // the detail view cannot edit it.
            builder.AddAttribute(77, "DetailRowTemplate", (RenderFragment<GridDetailRowTemplateContext>)(detailContext => detail =>
            {
                var location = (Location)detailContext.DataItem;
                detail.OpenComponent<FormLayout_Location>(78);
                detail.AddComponentParameter(79, "Location", location);
                detail.AddComponentParameter(80, "ReadOnly", true);
                detail.CloseComponent();
            }));
            builder.AddAttribute(81, "EditFormTemplate", (RenderFragment<GridEditFormTemplateContext>)(editFormContext => editForm =>
            {
                var location = (Location)editFormContext.EditModel;
                // Sets ClientId to 1 on the edit model each time the edit form renders,
                // overwriting any existing value before OnEditModelSaving copies it to the entity.
                location.ClientId = 1;
                editForm.OpenComponent<FormLayout_Location>(82);
                editForm.AddComponentParameter(83, "Location", location);
                editForm.CloseComponent();
            }));
            // Stores the rendered grid instance in _grid so the handlers can call
            // StartEditNewRowAsync, ShowDataItemDeleteConfirmation and Reload on it.
            builder.AddComponentReferenceCapture(84, value => _grid = (DxGrid)value);
            builder.CloseComponent();
        }
    }
}
