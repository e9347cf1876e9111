/*
 * Shows the activity log in a DevExpress grid, using a no-tracking EF Core query over ActivityLog
 * that is narrowed by an ActivityLogFilter. The component creates its own DbContext from the
 * factory in OnInitialized and disposes it in Dispose. A filter change, the toolbar refresh button
 * or the admin check each rebuild the data source from that context and ask the grid to reload.
 * Rendering takes two passes: the first shows only the toolbar and a Loading placeholder, then
 * OnAfterRender sets PreRendered so the next render builds the grid. The grid layout is saved and
 * restored through GridStateProvider under a fixed id, column visibility comes from parameters,
 * and the date format depends on the user's role.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using SyveTor.Components.Shared;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Helpers;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.States;

namespace SyveTor.Components;

public class ActivityLogGrid : ComponentBase, IDisposable
{
    /// <summary>
    /// Key under which GridStateProvider saves and loads the layout; it is also passed to the grid
    /// as its id.
    /// </summary>
    private const string GridId = "archive-grid";

    [Parameter]
    public bool ShowEventTime { get; set; }

    [Inject]
    public GridStateProvider GridStateProvider { get; set; }

    [Parameter]
    public bool TimestampColumnEnabled { get; set; } = true;

    [Parameter]
    public bool ExecutorColumnEnabled { get; set; } = true;

    [Parameter]
    public bool PersonColumnEnabled { get; set; } = true;

    [Parameter]
    public bool CompanyColumnEnabled { get; set; } = true;

    [Parameter]
    public bool MessageColumnEnabled { get; set; } = true;

    [Parameter]
    public bool ActionColumnEnabled { get; set; } = true;

    [Parameter]
    public bool ObjectColumnEnabled { get; set; } = true;

    /// <summary>
    /// Set by the reference capture when the grid renders, so until then a reload only rebuilds the
    /// data source.
    /// </summary>
    private DxGrid _grid;

    private ActivityLogFilter _filter;
    [Parameter]
    public ActivityLogFilter Filter
    {
        get => _filter;
        // The subscription moves from the old filter to the new one, so only the current filter
        // triggers reloads. If this setter runs before OnInitialized, _dbContext is still null,
        // CreateDataSource returns early, and OnInitialized builds the source later.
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

    /// <summary>
    /// Created once per component instance and shared by every data source built afterwards.
    /// </summary>
    private ApplicationDbContext _dbContext;
    [Inject]
    private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }

    [Inject]
    private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

    private GridDevExtremeDataSource<ActivityEntry> GridDataSource { get; set; }

    /// <summary>
    /// Stays false during the first render so the grid is not built until the component has
    /// rendered once.
    /// </summary>
    private bool PreRendered { get; set; } = false;

    protected override void OnInitialized()
    {
        // The context must exist before CreateDataSource runs, because its null guard would
        // otherwise leave GridDataSource unset.
        _dbContext = ContextFactory.CreateDbContext();
        CreateDataSource();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // only if the component has finished rendered 
        if (firstRender)
        {
            // The extra render swaps the Loading placeholder for the grid.
            PreRendered = true;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Builds a fresh source each time instead of changing the old one, so the grid's query always
    /// carries the filter values current at call time.
    /// </summary>
    private void CreateDataSource()
    {
        if (_dbContext == null)
        {
            return;
        }

        // create query
        var queryable = _dbContext.ActivityLog.AsNoTracking();

        // apply filter
        queryable = queryable.ApplyFilter(_filter);

        // assign datasource
        GridDataSource = new GridDevExtremeDataSource<ActivityEntry>(queryable);
    }

    /// <summary>
    /// Public so that a parent holding a reference can force a refresh; the toolbar button and
    /// filter changes use it too.
    /// </summary>
    public void GridReloadData()
    {
        // recreate datasource, so it contains the latest filters
        CreateDataSource();

        // reload grid
        _grid?.Reload();
    }
    /// <summary>
    /// Blazor runs this after OnInitialized, so the context and a first data source already exist
    /// here.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var state = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        var authUser = state.User;
        
        // show the time of day only for admins
        if (!authUser.IsInRole("Admin"))
        {
            return;
        }

        // "g" is the .NET short date plus short time pattern and replaces the default "d" short
        // date. The new format reaches the Datum column the next time the columns render.
        _dateDisplayFormat = "g";
        GridReloadData();
    }
    private void OnFilterChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
    {
        GridReloadData();
        // PropertyChanged may be raised off the renderer's dispatcher, so the re-render is sent
        // through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    string _dateDisplayFormat = "d";

    /// <summary>
    /// The toolbar is always rendered first, so the refresh button is present even while the
    /// placeholder is shown.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-2 d-flex justify-content-between align-items-center");
        builder.OpenComponent<DxToolbar>(2);
        builder.AddComponentParameter(3, "ItemRenderStyleMode", ToolbarRenderStyleMode.Contained);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<DxToolbarItem>(5);
            toolbar.AddComponentParameter(6, "Text", "");
            toolbar.AddComponentParameter(7, "Tooltip", "Aktualisieren");
            toolbar.AddComponentParameter(8, "BeginGroup", true);
            toolbar.AddComponentParameter(9, "IconCssClass", "fas fa-sync");
            // The click args are dropped and GridReloadData is called directly.
            toolbar.AddComponentParameter(10, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, GridReloadData));
            toolbar.AddComponentParameter(11, "RenderStyle", ButtonRenderStyle.Secondary);
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // show a placeholder until the component has been rendered once
        if (!PreRendered)
        {
            // Returning here skips the grid completely on the first render, so _grid stays null
            // until the second render.
            builder.OpenComponent<Loading>(12);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<DxGrid>(13);
        builder.AddComponentParameter(14, "id", GridId);
        builder.AddComponentParameter(15, "Data", GridDataSource);
        // Both layout callbacks pass GridId so the saved layout belongs to this grid.
        builder.AddComponentParameter(16, "LayoutAutoSaving",
            new Func<GridPersistentLayoutEventArgs, Task>(arg => GridStateProvider.SaveGridLayout(arg, GridId)));
        builder.AddComponentParameter(17, "LayoutAutoLoading",
            new Func<GridPersistentLayoutEventArgs, Task>(arg => GridStateProvider.LoadGridLayout(arg, GridId)));
        builder.AddComponentParameter(18, "PagerNavigationMode", PagerNavigationMode.NumericButtons);
        builder.AddComponentParameter(19, "PageSizeSelectorVisible", true);
        builder.AddComponentParameter(20, "PageSizeSelectorAllRowsItemVisible", false);
        builder.AddComponentParameter(21, "PageSizeSelectorItems", ComponentsSettings.DefaultPageSizes);
        builder.AddComponentParameter(22, "PageSize", 20);
        builder.AddAttribute(23, "Columns", (RenderFragment)BuildColumns);
        // Keeps the grid instance so GridReloadData can call Reload on it.
        builder.AddComponentReferenceCapture(24, value => _grid = (DxGrid)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each column's Visible comes from its parameter, so a hidden column stays defined and only
    /// its display is switched off.
    /// </summary>
    private void BuildColumns(RenderTreeBuilder columns)
    {
        columns.OpenComponent<DxGridDataColumn>(0);
        columns.AddComponentParameter(1, "FieldName", "DateTime");
        columns.AddComponentParameter(2, "Caption", "Datum");
        columns.AddComponentParameter(3, "Width", "150px");
        // DateTime descending as the primary sort (SortIndex 0) puts the newest entries first.
        columns.AddComponentParameter(4, "SortOrder", GridColumnSortOrder.Descending);
        columns.AddComponentParameter(5, "SortIndex", 0);
        columns.AddComponentParameter(6, "DisplayFormat", _dateDisplayFormat);
        columns.AddComponentParameter(7, "Visible", TimestampColumnEnabled);
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(8);
        columns.AddComponentParameter(9, "FieldName", "Action");
        columns.AddComponentParameter(10, "Caption", "Aktion");
        columns.AddComponentParameter(11, "Visible", ActionColumnEnabled);
        columns.AddComponentParameter(12, "Width", "100px");
        columns.AddAttribute(13, "CellDisplayTemplate",
            (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
            {
                // A cell whose value is not an Activity renders nothing instead of the raw value.
                if (context.Value is Activity activity)
                {
                    cell.OpenElement(0, "span");
                    cell.AddContent(1, EnumHelper.GetDisplayName(activity));
                    cell.CloseElement();
                }
            }));
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(14);
        columns.AddComponentParameter(15, "FieldName", "Executor");
        columns.AddComponentParameter(16, "Width", "100px");
        columns.AddComponentParameter(17, "Caption", "Benutzer");
        columns.AddComponentParameter(18, "Visible", ExecutorColumnEnabled);
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(19);
        columns.AddComponentParameter(20, "FieldName", "Message");
        columns.AddComponentParameter(21, "Caption", "Meldung");
        columns.AddComponentParameter(22, "Visible", MessageColumnEnabled);
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(23);
        columns.AddComponentParameter(24, "FieldName", "PersonName");
        columns.AddComponentParameter(25, "Caption", "Name");
        columns.AddComponentParameter(26, "Visible", PersonColumnEnabled);
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(27);
        columns.AddComponentParameter(28, "FieldName", "CompanyName");
        columns.AddComponentParameter(29, "Caption", "Firma");
        columns.AddComponentParameter(30, "Visible", CompanyColumnEnabled);
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(31);
        columns.AddComponentParameter(32, "FieldName", "ObjectType");
        columns.AddComponentParameter(33, "Caption", "Typ");
        columns.AddComponentParameter(34, "Visible", ObjectColumnEnabled);
        columns.AddAttribute(35, "CellDisplayTemplate",
            (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
            {
                // Rows that are not an ActivityEntry get an empty cell.
                if (context.DataItem is not ActivityEntry entry)
                {
                    return;
                }

                var typeName = EnumHelper.GetDisplayName(entry.ObjectType);

                // entries of the object the log is filtered on get no link to it
                var isFilteredObject = _filter.ObjectReference.HasValue
                    && (!_filter.ObjectType.HasValue || _filter.ObjectType == entry.ObjectType);

                // Only Person, Company and Event entries get a link; every other type is shown as
                // plain text.
                var isEditable = entry.ObjectType == ObjectType.Person
                    || entry.ObjectType == ObjectType.Company
                    || entry.ObjectType == ObjectType.Event;

                // With ObjectReference set and ObjectType null, every row counts as the filtered
                // object and no links appear. With ObjectType set to Company, only Company rows
                // lose their link, and Person or Event rows still get one.
                if (!isFilteredObject && isEditable)
                {
                    cell.OpenElement(0, "a");
                    // Relative link built from the lowercased enum name, so ObjectType.Event with
                    // id 42 gives "edit/event/42".
                    cell.AddAttribute(1, "href", $"edit/{entry.ObjectType.ToString().ToLower()}/{entry.ObjectReferenceId}");
                    cell.AddContent(2, typeName);
                    cell.CloseElement();
                }
                else
                {
                    cell.AddContent(3, typeName);
                }
            }));
        columns.CloseComponent();
    }

    public void Dispose()
    {
        // Unsubscribing stops the filter from keeping this disposed component alive and from
        // calling reloads on it.
        _filter.PropertyChanged -= OnFilterChanged;
        _dbContext?.Dispose();
    }
}
