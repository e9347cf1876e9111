/*
 * Shows the change log in a DevExpress grid whose data comes from an EF Core query built from a
 * shared ChangeLogFilter. The component opens its own DbContext from the injected factory in
 * OnInitialized and keeps it until Dispose. It builds a fresh data source from that context
 * through ChangeLogRepository.ApplyFilter when a filter instance is assigned, when the filter
 * raises PropertyChanged, and when the refresh button is clicked. Layout changes the user makes in
 * the grid are stored as JSON in GridStateProvider and read back when the grid loads its layout.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Helpers;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Enums;
using SyveTor.Shared.Filter;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.States;
using System.Text.Json;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

namespace SyveTor.Components
{
    public class ChangeLogGrid : ComponentBase, IDisposable
    {
        /// <summary>
        /// These flags feed the Visible parameter of the matching grid columns declared in
        /// BuildRenderTree.
        /// </summary>
        [Parameter] public bool TimestampColumnEnabled { get; set; } = true;
        [Parameter] public bool UserColumnEnabled { get; set; } = true;
        [Parameter] public bool ActionColumnEnabled { get; set; } = true;
        [Parameter] public bool ObjectColumnEnabled { get; set; } = true;
        [Parameter] public bool FieldNameColumnEnabled { get; set; } = true;
        [Parameter] public bool OldValueColumnEnabled { get; set; } = true;
        [Parameter] public bool NewValueColumnEnabled { get; set; } = true;

        /// <summary>
        /// _dbContext is owned by this component: it is created in OnInitialized and disposed in
        /// Dispose. _grid is null until the reference capture runs after the grid first renders.
        /// </summary>
        private ChangeLogFilter _filter = null!;
        private ApplicationDbContext _dbContext = null!;
        private DxGrid _grid = null!;
        [Inject] public GridStateProvider GridStateProvider { get; set; } = null!;
        [Inject] IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = null!;

        [Parameter]
        public ChangeLogFilter Filter
        {
            get => _filter;
            // Unsubscribing from the previous instance before subscribing to the new one keeps
            // exactly one handler attached. This holds even when a re-render passes the same
            // instance again, so a single change never triggers several reloads. Blazor assigns
            // parameters before OnInitialized, so on the first assignment _dbContext is still null
            // and GridReloadData builds nothing; the data source is first built in OnInitialized.
            set
            {
                if (_filter != null)
                {
                    _filter.PropertyChanged -= OnFilterChanged;
                }
                _filter = value;
                _filter.PropertyChanged += OnFilterChanged;
                GridReloadData();
            }
        }

        protected override void OnInitialized()
        {
            // The context must outlive this method because the grid's data source runs the query
            // lazily each time the grid requests data.
            _dbContext = ContextFactory.CreateDbContext();
            CreateDataSource();
        }

        Task HandleLayoutChange(GridPersistentLayoutEventArgs layout)
        {
            // Keeping the layout as a JSON string in GridStateProvider lets a later instance of
            // this grid that uses the same provider restore it.
            GridStateProvider.ChangeLogGridData.GridLayout = JsonSerializer.Serialize(layout.Layout);
            return Task.CompletedTask;
        }

        Task RestoreLayout(GridPersistentLayoutEventArgs layout)
        {
            // When no layout has been saved, layout.Layout is left untouched and the grid uses the
            // column definitions declared below.
            if (!string.IsNullOrEmpty(GridStateProvider.ChangeLogGridData.GridLayout))
            {
                layout.Layout = JsonSerializer.Deserialize<GridPersistentLayout>(GridStateProvider.ChangeLogGridData.GridLayout);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// PropertyChanged can be raised by any code holding the filter. InvokeAsync runs the
        /// reload and StateHasChanged on the renderer's synchronization context, and the returned
        /// task is discarded.
        /// </summary>
        private void OnFilterChanged(object? sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            _ = InvokeAsync(() =>
            {
                GridReloadData();
                StateHasChanged();
            });
        }

        GridDevExtremeDataSource<ChangeEntry> GridDataSource { get; set; } = null!;

        private void CreateDataSource()
        {
            // This covers the call that comes from the Filter setter before OnInitialized has
            // created the context.
            if (_dbContext == null)
            {
                return;
            }
            // AsNoTracking keeps the long-lived context from tracking the entities read for
            // display, so repeated reloads do not pile up tracked entries.
            IQueryable<ChangeEntry> query = _dbContext.ChangeLog.AsNoTracking();
            query = ChangeLogRepository.ApplyFilter(query, _filter);
            // A new data source object only reaches the grid through its Data parameter on the
            // next render of this component.
            GridDataSource = new GridDevExtremeDataSource<ChangeEntry>(query);
        }

        /// <summary>
        /// Public so a parent can force a refresh. The null-conditional call skips Reload while the
        /// grid reference has not been captured yet.
        /// </summary>
        public void GridReloadData()
        {
            CreateDataSource();
            _grid?.Reload();
        }

        /// <summary>
        /// Detaching the handler stops the filter, which may outlive this component, from calling
        /// back into it. The context opened in OnInitialized is then disposed.
        /// </summary>
        public void Dispose()
        {
            if (_filter != null)
            {
                _filter.PropertyChanged -= OnFilterChanged;
            }
            _dbContext?.Dispose();
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "mb-2 d-flex justify-content-between align-items-center");
            __builder.OpenComponent<DxToolbar>(2);
            __builder.AddComponentParameter(3, "ItemRenderStyleMode", global::DevExpress.Blazor.ToolbarRenderStyleMode.Contained);
            __builder.AddAttribute(4, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<DxToolbarItem>(5);
                __builder2.AddComponentParameter(6, "Text", "");
                __builder2.AddComponentParameter(7, "Tooltip", "Aktualisieren");
                __builder2.AddComponentParameter(8, "BeginGroup", true);
                __builder2.AddComponentParameter(9, "IconCssClass", "fas fa-sync");
                // Because the callback is created with this component as receiver, Blazor
                // re-renders the component after the click, which passes the rebuilt data source
                // to the grid.
                __builder2.AddComponentParameter(10, "Click", EventCallback.Factory.Create<global::DevExpress.Blazor.ToolbarItemClickEventArgs>(this, () => GridReloadData()));
                __builder2.AddComponentParameter(11, "RenderStyle", ButtonRenderStyle.Secondary);
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(12, "\r\n\r\n\r\n");
            __builder.OpenComponent<DxGrid>(13);
            __builder.AddComponentParameter(14, "id", "archive-grid");
            __builder.AddComponentParameter(15, "Data", GridDataSource);
            __builder.AddComponentParameter(16, "ColumnResizeMode", global::DevExpress.Blazor.GridColumnResizeMode.NextColumn);
            __builder.AddComponentParameter(17, "PagerNavigationMode", global::DevExpress.Blazor.PagerNavigationMode.NumericButtons);
            __builder.AddComponentParameter(18, "PageSizeSelectorVisible", true);
            // The page-size selector offers ComponentsSettings.DefaultPageSizes without an
            // all-rows entry, so the grid always requests data in pages, starting at 20 rows.
            __builder.AddComponentParameter(19, "PageSizeSelectorAllRowsItemVisible", false);
            __builder.AddComponentParameter(20, "PageSizeSelectorItems", ComponentsSettings.DefaultPageSizes);
            __builder.AddComponentParameter(21, "PageSize", 20);
            // The grid calls RestoreLayout when it loads its layout and HandleLayoutChange when it
            // saves a changed one.
            __builder.AddComponentParameter(66, "LayoutAutoLoading", (Func<GridPersistentLayoutEventArgs, Task>)RestoreLayout);
            __builder.AddComponentParameter(67, "LayoutAutoSaving", (Func<GridPersistentLayoutEventArgs, Task>)HandleLayoutChange);
            __builder.AddAttribute(22, "Columns", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<DxGridDataColumn>(23);
                __builder2.AddComponentParameter(24, "FieldName", nameof(ChangeEntry.Timestamp));
                __builder2.AddComponentParameter(25, "Caption", "Datum");
                __builder2.AddComponentParameter(26, "Visible", TimestampColumnEnabled);
                // By default the newest entries come first. A restored layout can replace this
                // sort.
                __builder2.AddComponentParameter(27, "SortOrder", GridColumnSortOrder.Descending);
                __builder2.AddComponentParameter(28, "SortIndex", 0);
                __builder2.AddComponentParameter(29, "Width", "15%");
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(30, "\r\n        ");
                __builder2.OpenComponent<DxGridDataColumn>(31);
                __builder2.AddComponentParameter(32, "FieldName", nameof(ChangeEntry.User));
                __builder2.AddComponentParameter(33, "Caption", "Benutzer");
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(34, "\r\n        ");
                __builder2.OpenComponent<DxGridDataColumn>(35);
                __builder2.AddComponentParameter(36, "FieldName", nameof(ChangeEntry.Action));
                __builder2.AddComponentParameter(37, "Caption", "Aktion");
                __builder2.AddComponentParameter(38, "Visible", ActionColumnEnabled);
                // The cell shows the enum's display name. When the value is not a ChangeAction,
                // such as null, the cell stays empty.
                __builder2.AddAttribute(39, "CellDisplayTemplate", (RenderFragment<DevExpress.Blazor.GridDataColumnCellDisplayTemplateContext>)((context) => (__builder3) =>
                {
                    if (context.Value is ChangeAction action)
                    {
                        __builder3.OpenElement(40, "span");
                        __builder3.AddContent(41, action.GetDisplayName());
                        __builder3.CloseElement();
                    }
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(42, "\r\n        ");
                __builder2.OpenComponent<DxGridDataColumn>(43);
                __builder2.AddComponentParameter(44, "FieldName", nameof(ChangeEntry.ObjectType));
                __builder2.AddComponentParameter(45, "Caption", "Objekt");
                __builder2.AddComponentParameter(46, "Visible", ObjectColumnEnabled);
                // Works like the action column's template, using ObjectType display names.
                __builder2.AddAttribute(47, "CellDisplayTemplate", (RenderFragment<DevExpress.Blazor.GridDataColumnCellDisplayTemplateContext>)((context) => (__builder3) =>
                {
                    if (context.Value is ObjectType objectType)
                    {
                        __builder3.OpenElement(48, "span");
                        __builder3.AddContent(49, objectType.GetDisplayName());
                        __builder3.CloseElement();
                    }
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(50, "\r\n        ");
                __builder2.OpenComponent<DxGridDataColumn>(51);
                __builder2.AddComponentParameter(52, "FieldName", nameof(ChangeEntry.FieldName));
                __builder2.AddComponentParameter(53, "Caption", "Feld");
                __builder2.AddComponentParameter(54, "Visible", FieldNameColumnEnabled);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(55, "\r\n        ");
                __builder2.OpenComponent<DxGridDataColumn>(56);
                __builder2.AddComponentParameter(57, "FieldName", nameof(ChangeEntry.OldValue));
                __builder2.AddComponentParameter(58, "Caption", "Alter Wert");
                __builder2.AddComponentParameter(59, "Visible", OldValueColumnEnabled);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(60, "\r\n        ");
                __builder2.OpenComponent<DxGridDataColumn>(61);
                __builder2.AddComponentParameter(62, "FieldName", nameof(ChangeEntry.NewValue));
                __builder2.AddComponentParameter(63, "Caption", "Neuer Wert");
                __builder2.AddComponentParameter(64, "Visible", NewValueColumnEnabled);
                __builder2.CloseComponent();
            }));
            // GridReloadData relies on this captured reference to call Reload on the grid.
            __builder.AddComponentReferenceCapture(65, (__value) => { _grid = (DevExpress.Blazor.DxGrid)__value; });
            __builder.CloseComponent();
        }
    }
}
