/*
 * Shows a sign-in-only Blazor page at /attendees that lists attendee rows in a DevExpress grid,
 * with its markup built by hand in BuildRenderTree. On initialization the page opens one database
 * context for its lifetime, works out from the user's roles whether the "Aktion" command is
 * allowed, and loads the IDs of the locations assigned to the current user. Those IDs and the
 * shared EventFilter held by GridStateProvider are passed to GetAttendeeList to build the grid's
 * data source. Any PropertyChanged on that filter, such as search text typed into the toolbar box,
 * rebuilds the source and reloads the grid. The grid itself is rendered only after the first
 * render, and Dispose unsubscribes from the filter and disposes the context.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using DevExpress.Blazor;
using DevExpress.Data.Filtering;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using SyveTor.Components.Shared;
using SyveTor.Data;
using SyveTor.Helpers;
using SyveTor.Shared;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components.Pages;

[Authorize]
[Route("/attendees")]
public class AttendeeListPage : ComponentBase, IDisposable
{
    [Inject] private Services.ToastService Toast { get; set; } = default!;
    [Inject] private Services.EventService Service { get; set; } = default!;
    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = default!;
    [Inject] private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    /// <summary>
    /// Holds the shared grid filter, and loads, saves and resets the grid layout under the
    /// "attendee-grid" key.
    /// </summary>
    [Inject] private GridStateProvider GridStateProvider { get; set; } = default!;
    [Inject] private UserManager<ApplicationUser> UserManager { get; set; } = default!;

    /// <summary>
    /// Assigned by the component reference capture in BuildRenderTree, so it is only set once the
    /// grid has been rendered, which happens after PreRendered turns true.
    /// </summary>
    private DxGrid _grid = default!;
    /// <summary>
    /// One context per page instance: created in OnInitialized, used by every data source query,
    /// and disposed in Dispose.
    /// </summary>
    private ApplicationDbContext _dbContext = default!;
    private AuthenticationState _authState = default!;
    /// <summary>
    /// True only for users in the Admin or Superuser role. Both the toolbar button's Enabled state
    /// and ActionSelected check it.
    /// </summary>
    private bool _actionButtonEnabled;
    /// <summary>
    /// Not a stored reference: it is read again from GridStateProvider on every access, so the
    /// subscription in OnInitializedAsync and its removal in Dispose both go through this lookup.
    /// </summary>
    private EventFilter Filter => GridStateProvider.EventGridData.Filter as EventFilter;
    private GridDataSource<AttendeeListDto> GridDataSource { get; set; } = default!;
    /// <summary>
    /// Stays false until the first OnAfterRender. Until then BuildRenderTree shows the Loading
    /// component instead of the grid.
    /// </summary>
    private bool PreRendered { get; set; } = false;

    /// <summary>
    /// Typed as object because the grid's SelectedDataItemChanged callback delivers object.
    /// SelectedItem casts it and yields null when nothing is selected or the item is not an
    /// AttendeeListDto.
    /// </summary>
    private object? SelectedObject { get; set; } = null;
    private AttendeeListDto? SelectedItem => SelectedObject as AttendeeListDto;

    protected override void OnInitialized()
    {
        // Created in the synchronous OnInitialized, which Blazor runs before OnInitializedAsync,
        // so the context exists when the queries there run.
        _dbContext = ContextFactory.CreateDbContext();
    }

    protected override async Task OnInitializedAsync()
    {
        _authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        // A user in either role is enough. Anyone else can still select and edit, but cannot take
        // the action.
        _actionButtonEnabled = _authState.User.IsInRole("Admin") || _authState.User.IsInRole("Superuser");
        // Finds users whose UserName equals the signed-in identity's name, flattens their assigned
        // locations and keeps only the IDs. ToList runs the query at once. If no user matches or
        // the user has no assigned locations, the result is an empty list, and that empty list is
        // what GetAttendeeList receives.
        _allowedLocations = _dbContext.Users
            .Include(user => user.AssignedLocations)
            .Where(user => user.UserName == _authState.User.Identity!.Name)
            .SelectMany(p => p.AssignedLocations)
            .Select(location => location.Id)
            .ToList();

        // Subscribes before the first data source is built, so every later filter change reloads
        // the grid. Dispose must remove this same handler.
        Filter.PropertyChanged += OnFilterChanged;
        // Builds the initial data source while the grid is not yet rendered, so it is ready when
        // PreRendered flips.
        CreateDataSource();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            // Setting the flag alone does not re-render. The explicit StateHasChanged triggers the
            // second render that replaces the Loading placeholder with the grid.
            PreRendered = true;

            StateHasChanged();
        }
    }

    private void CreateDataSource()
    {
        // Builds the query from the filter's current values and the allowed location IDs, then
        // wraps it for the grid. The method runs again on every reload, so each reload sees the
        // latest filter values.
        var dataSource = _dbContext.GetAttendeeList(Filter, _allowedLocations);
        GridDataSource = new GridDataSource<AttendeeListDto>(dataSource);
    }

    private void GridReloadData()
    {
        // Order matters: a fresh data source is built first, then the grid is told to reload. The
        // re-render then passes the new GridDataSource to the grid as its Data parameter.
        CreateDataSource();

        _grid.Reload();

        // InvokeAsync dispatches the re-render onto the renderer's synchronization context,
        // because this method is also reached from the filter's PropertyChanged event and not only
        // from UI callbacks.
        InvokeAsync(StateHasChanged);
    }

    private void OnFilterChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Any property change on the filter causes a full rebuild and reload, whichever property
        // changed.
        GridReloadData();
    }

    public void Dispose()
    {
        // Detaches from the shared filter so it no longer calls back into this page once the page
        // is gone.
        Filter.PropertyChanged -= OnFilterChanged;
        _dbContext?.Dispose();
    }

    private void EditSelected()
    {
        // Does nothing without a selection. With one, it opens the edit page of the event that the
        // selected attendee row belongs to.
        if (SelectedItem != null)
        {
            NavigationManager.NavigateTo($"/edit/event/{SelectedItem.EventId}", false, false);
        }
    }

    private void ActionSelected()
    {
        // The role check is repeated here because a row double-click also calls this method, and
        // that path is not limited by the toolbar button's Enabled state.
        if (SelectedItem != null && _actionButtonEnabled)
        {
            NavigationManager.NavigateTo($"/action/event/{SelectedItem.EventId}", false, false);
        }
    }

    private void ColumnChooserButton_Click(ToolbarItemClickEventArgs arg)
    {
        _grid.ShowColumnChooser();
    }

    private bool ShowGroupPanel { get; set; } = false;

    private void GroupingButton_Click(ToolbarItemClickEventArgs obj)
    {
        // Flipping the flag and re-rendering sends the new ShowGroupPanel value to the grid as a
        // parameter.
        ShowGroupPanel = !ShowGroupPanel;

        StateHasChanged();
    }

    private async Task ResetLayoutButton_Click(ToolbarItemClickEventArgs obj)
    {
        // Uses the same key as the LayoutAutoLoading and LayoutAutoSaving callbacks.
        // ShowGroupPanel is page state rather than part of that layout, so it is reset separately
        // below.
        await GridStateProvider.ResetLayout("attendee-grid");

        ShowGroupPanel = false;

        StateHasChanged();
    }

    /// <summary>
    /// startDate is an exclusive upper bound on StartDate, and endDate is an inclusive lower bound
    /// on EndDate. Together they keep rows that overlap the span from endDate up to startDate,
    /// which is why callers pass the later date first. A null argument clears that field's
    /// criterion, so calling with no arguments removes both.
    /// </summary>
    private void ApplyDateTimeFilter(DateTime? startDate = null, DateTime? endDate = null)
    {
        // BeginUpdate and EndUpdate wrap both criteria changes so the grid applies them as one
        // batch.
        _grid.BeginUpdate();

        // The criteria refer to the fields by name, StartDate and EndDate, which match the
        // FieldName of the date columns defined in BuildColumns.
        _grid.SetFieldFilterCriteria(nameof(EventListDto.StartDate),
            startDate is null ? null : CriteriaOperator.FromLambda<EventListDto>(e => e.StartDate < startDate));

        _grid.SetFieldFilterCriteria(nameof(EventListDto.EndDate),
            endDate is null ? null : CriteriaOperator.FromLambda<EventListDto>(e => e.EndDate >= endDate));

        _grid.EndUpdate();
    }

    private void FilterTodayClick()
    {
        var today = DateTime.Today;
        var tomorrow = today.AddDays(1);

        // Worked through: the bounds are midnight tomorrow and midnight today, so a row passes
        // when it starts before midnight tomorrow and ends at or after midnight today, meaning it
        // touches today in any way.
        ApplyDateTimeFilter(tomorrow, today);
    }

    private void FilterWeekClick()
    {
        var today = DateTime.Today;
        // Week number under the current culture's calendar, with Monday as the first weekday and
        // week 1 being the week that contains the first of January (CalendarWeekRule.FirstDay).
        var weekNo = Calendar.ReadOnly(CultureInfo.CurrentCulture.Calendar).GetWeekOfYear(today, CalendarWeekRule.FirstDay,
            DayOfWeek.Monday);

        var firstDayOfWeek = DateTimeHelper.FirstDateOfWeek(today.Year, weekNo);
        // Moves the upper bound one day past the helper's last date, so rows starting on that last
        // day still pass the strict less-than test on StartDate.
        var lastDayOfWeek = DateTimeHelper.LastDateOfWeek(today.Year, weekNo).AddDays(1);

        // Same argument order as the Today case: the later bound comes first, the earliest date
        // second.
        ApplyDateTimeFilter(lastDayOfWeek, firstDayOfWeek);
    }

    private void FilterAllClick()
    {
        // Both arguments default to null, which clears both date criteria.
        ApplyDateTimeFilter();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are hard-coded per source position and unique across this class,
        // including the nested fragments. Blazor's diffing relies on each one staying constant for
        // the same piece of markup.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");

        builder.OpenComponent<PageHeader>(2);
        builder.AddComponentParameter(3, "Title", "Besucher");
        builder.CloseComponent();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "col-12");

        // The grid appears only after OnAfterRender has set PreRendered. Before that, the Loading
        // component is shown in its place.
        if (PreRendered)
        {
            builder.OpenComponent<DxGrid>(7);
            builder.AddComponentParameter(8, "id", "attendee-grid");
            builder.AddComponentParameter(9, "Data", GridDataSource);
            builder.AddComponentParameter(10, "AutoCollapseDetailRow", true);
            builder.AddComponentParameter(11, "AllowSort", true);
            builder.AddComponentParameter(12, "HighlightRowOnHover", true);
            builder.AddComponentParameter(13, "SelectionMode", GridSelectionMode.Single);
            builder.AddComponentParameter(14, "AllowColumnReorder", true);
            builder.AddComponentParameter(15, "AllowGroup", true);
            builder.AddComponentParameter(16, "ShowGroupPanel", ShowGroupPanel);
            builder.AddComponentParameter(17, "AllowSelectRowByClick", true);
            // A double-click goes straight to ActionSelected, which applies the role check itself.
            builder.AddComponentParameter(18, "RowDoubleClick",
                EventCallback.Factory.Create<GridRowClickEventArgs>(this, ActionSelected));
            // The grid layout is restored and saved automatically under "attendee-grid", the same
            // key that ResetLayoutButton_Click clears.
            builder.AddComponentParameter(19, "LayoutAutoLoading",
                new Func<GridPersistentLayoutEventArgs, Task>(arg => GridStateProvider.LoadGridLayout(arg, "attendee-grid")));
            builder.AddComponentParameter(20, "LayoutAutoSaving",
                new Func<GridPersistentLayoutEventArgs, Task>(arg => GridStateProvider.SaveGridLayout(arg, "attendee-grid")));
            builder.AddComponentParameter(21, "SearchBoxInputDelay", 2000);
            builder.AddComponentParameter(22, "bind-SearchText", Filter.FilterText);
            builder.AddComponentParameter(23, "PagerNavigationMode", PagerNavigationMode.NumericButtons);
            builder.AddComponentParameter(24, "PageSizeSelectorVisible", true);
            builder.AddComponentParameter(25, "PageSizeSelectorAllRowsItemVisible", false);
            // Page sizes come from the shared settings, the "all rows" choice is hidden, and the
            // grid starts with 10 rows per page.
            builder.AddComponentParameter(26, "PageSizeSelectorItems", ComponentsSettings.DefaultPageSizes);
            builder.AddComponentParameter(27, "PageSize", 10);
            // The selection is bound two ways: the callback stores the new item. Because the
            // callback targets this page, the page re-renders, and the toolbar's Enabled states
            // follow the selection.
            builder.AddComponentParameter(28, "SelectedDataItem", SelectedObject);
            builder.AddComponentParameter(29, "SelectedDataItemChanged",
                EventCallback.Factory.Create<object>(this, (object value) => { SelectedObject = value; }));
            // The toolbar template ignores its context and always renders the same toolbar.
            builder.AddAttribute(30, "ToolbarTemplate",
                (RenderFragment<GridToolbarTemplateContext>)(context => BuildToolbar));
            builder.AddAttribute(113, "Columns", (RenderFragment)BuildColumns);
            // Runs each time the grid instance is captured, which is how _grid gets set for the
            // toolbar handlers.
            builder.AddComponentReferenceCapture(200, value => _grid = (DxGrid)value);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<Loading>(201);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// A contained-style toolbar whose items come from BuildToolbarItems.
    /// </summary>
    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxToolbar>(31);
        builder.AddComponentParameter(32, "ItemRenderStyleMode", ToolbarRenderStyleMode.Contained);
        builder.AddAttribute(33, "ChildContent", (RenderFragment)BuildToolbarItems);
        builder.CloseComponent();
    }

    /// <summary>
    /// Items in order: Aktion and Bearbeiten on the selected row, a refresh icon, the
    /// Heute/Woche/Alle date group, then right-aligned column chooser, grouping toggle, layout
    /// reset and the search box. BeginGroup starts each visual group.
    /// </summary>
    private void BuildToolbarItems(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxToolbarItem>(34);
        builder.AddComponentParameter(35, "Text", "Aktion");
        builder.AddComponentParameter(36, "BeginGroup", true);
        builder.AddComponentParameter(37, "Click",
            EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ActionSelected));
        builder.AddComponentParameter(38, "IconCssClass", "fas fa-location-arrow");
        // Needs both a selected row and the Admin or Superuser role.
        builder.AddComponentParameter(39, "Enabled", SelectedObject != null && _actionButtonEnabled);
        builder.AddComponentParameter(40, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(42);
        builder.AddComponentParameter(43, "Text", "Termin Bearbeiten");
        builder.AddComponentParameter(44, "Click",
            EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, EditSelected));
        builder.AddComponentParameter(45, "IconCssClass", "fas fa-pen");
        // Editing only needs a selected row.
        builder.AddComponentParameter(46, "Enabled", SelectedObject != null);
        builder.AddComponentParameter(47, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(49);
        builder.AddComponentParameter(50, "Text", "");
        builder.AddComponentParameter(51, "BeginGroup", true);
        // The refresh icon takes the same path as a filter change: new data source, then a grid
        // reload.
        builder.AddComponentParameter(52, "Click",
            EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, GridReloadData));
        builder.AddComponentParameter(53, "IconCssClass", "fas fa-sync");
        builder.AddComponentParameter(54, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(56);
        builder.AddComponentParameter(57, "Text", "Heute");
        builder.AddComponentParameter(58, "Click",
            EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, FilterTodayClick));
        builder.AddComponentParameter(59, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.AddComponentParameter(60, "BeginGroup", true);
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(62);
        builder.AddComponentParameter(63, "Text", "Woche");
        builder.AddComponentParameter(64, "Click",
            EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, FilterWeekClick));
        builder.AddComponentParameter(65, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(67);
        builder.AddComponentParameter(68, "Text", "Alle");
        builder.AddComponentParameter(69, "Click",
            EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, FilterAllClick));
        builder.AddComponentParameter(70, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(72);
        builder.AddComponentParameter(73, "Alignment", ToolbarItemAlignment.Right);
        builder.AddComponentParameter(74, "Text", "");
        builder.AddComponentParameter(75, "BeginGroup", true);
        builder.AddComponentParameter(76, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.AddComponentParameter(77, "Tooltip", "Spaltenauswahl anzeigen");
        builder.AddComponentParameter(78, "IconCssClass", "fas fa-fw fa-columns");
        builder.AddComponentParameter(79, "Click",
            EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ColumnChooserButton_Click));
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(81);
        builder.AddComponentParameter(82, "Alignment", ToolbarItemAlignment.Right);
        builder.AddComponentParameter(83, "Text", "");
        builder.AddComponentParameter(84, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.AddComponentParameter(85, "Tooltip", "Daten Gruppierung anzeigen");
        builder.AddComponentParameter(86, "IconCssClass", "fas fa-fw fa-layer-group");
        builder.AddComponentParameter(87, "Click",
            EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, GroupingButton_Click));
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(89);
        builder.AddComponentParameter(90, "Alignment", ToolbarItemAlignment.Right);
        builder.AddComponentParameter(91, "Text", "");
        builder.AddComponentParameter(92, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.AddComponentParameter(93, "Tooltip", "Layout zurücksetzen");
        builder.AddComponentParameter(94, "IconCssClass", "fas fa-fw fa-xmark");
        builder.AddComponentParameter(95, "Click",
            EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ResetLayoutButton_Click));
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(97);
        builder.AddComponentParameter(98, "BeginGroup", true);
        builder.AddComponentParameter(99, "Alignment", ToolbarItemAlignment.Right);
        // The search box is rendered as a custom item template instead of a plain button.
        builder.AddAttribute(100, "Template", (RenderFragment<IToolbarItemInfo>)(_ => BuildSearchBox));
        builder.CloseComponent();
    }

    private void BuildSearchBox(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxTextBox>(101);
        // In OnDelayedInput mode TextChanged fires once typing has paused for 1000 ms rather than
        // on every keystroke, which limits how often a reload can start.
        builder.AddComponentParameter(102, "BindValueMode", BindValueMode.OnDelayedInput);
        builder.AddComponentParameter(103, "InputDelay", (int?)1000);
        builder.AddComponentParameter(104, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
        builder.AddComponentParameter(105, "NullText", "Suche");
        builder.AddComponentParameter(106, "Text", Filter.FilterText);
        builder.AddComponentParameter(107, "TextChanged",
            EventCallback.Factory.Create<string>(this, (string value) => { Filter.FilterText = value; }));
        // Supplies the expression that @bind-Text would normally generate, pointing the editor at
        // Filter.FilterText.
        builder.AddComponentParameter(108, "TextExpression", (Expression<Func<string>>)(() => Filter.FilterText));
        builder.AddAttribute(109, "Buttons", (RenderFragment)(buttonsBuilder =>
        {
            // An icon-only editor button with a tooltip and no Click handler; searching is driven
            // by the delayed text input.
            buttonsBuilder.OpenComponent<DxEditorButton>(110);
            buttonsBuilder.AddComponentParameter(111, "IconCssClass", "fas fa-search");
            buttonsBuilder.AddComponentParameter(112, "Tooltip", "Suchen");
            buttonsBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildColumns(RenderTreeBuilder builder)
    {
        // A narrow column of row selection checkboxes.
        builder.OpenComponent<DxGridSelectionColumn>(114);
        builder.AddComponentParameter(115, "Width", "30px");
        builder.CloseComponent();

        // The attendance column shows a status icon instead of text. It cannot be sorted but can
        // be grouped, and it filters on display text.
        builder.OpenComponent<DxGridDataColumn>(117);
        builder.AddComponentParameter(118, "Width", "55px");
        builder.AddComponentParameter(119, "AllowSort", (bool?)false);
        builder.AddComponentParameter(120, "AllowGroup", (bool?)true);
        builder.AddComponentParameter(121, "FilterRowEditorVisible", false);
        builder.AddComponentParameter(122, "Caption", "Anwesend");
        builder.AddComponentParameter(123, "FieldName", "AttendanceState");
        builder.AddComponentParameter(124, "FilterMode", GridColumnFilterMode.DisplayText);
        builder.AddComponentParameter(125, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
        builder.AddAttribute(126, "CellDisplayTemplate",
            (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cellBuilder =>
            {
                // The pattern match guards against data items of any other type; for those the
                // cell stays empty.
                if (context.DataItem is AttendeeListDto item)
                {
                    cellBuilder.OpenElement(127, "span");
                    cellBuilder.AddAttribute(128, "class", "p-1");
                    cellBuilder.OpenComponent<AttendeeStatusIcon>(129);
                    cellBuilder.AddComponentParameter(130, "State", item.AttendanceState);
                    cellBuilder.CloseComponent();
                    cellBuilder.CloseElement();
                }
            }));
        builder.CloseComponent();

        // Sorting, grouping and filtering use LastName, but the cell shows the first name, a space
        // and the last name.
        builder.OpenComponent<DxGridDataColumn>(132);
        builder.AddComponentParameter(133, "FieldName", "LastName");
        builder.AddComponentParameter(134, "Caption", "Besucher");
        builder.AddComponentParameter(135, "FilterMode", GridColumnFilterMode.Value);
        builder.AddComponentParameter(136, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
        builder.AddAttribute(137, "CellDisplayTemplate",
            (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cellBuilder =>
            {
                if (context.DataItem is AttendeeListDto item)
                {
                    cellBuilder.OpenElement(138, "span");
                    cellBuilder.AddContent(139, item.FirstName + " " + item.LastName);
                    cellBuilder.CloseElement();
                }
            }));
        builder.CloseComponent();

        builder.OpenComponent<DxGridDataColumn>(141);
        builder.AddComponentParameter(142, "FieldName", "EventTitle");
        builder.AddComponentParameter(143, "Caption", "Termin");
        builder.AddComponentParameter(144, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
        builder.AddAttribute(145, "CellDisplayTemplate",
            (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cellBuilder =>
            {
                if (context.DataItem is AttendeeListDto item)
                {
                    cellBuilder.OpenElement(146, "span");
                    cellBuilder.AddAttribute(147, "class", "me-1");
                    cellBuilder.OpenComponent<EventStatusIcon>(148);
                    cellBuilder.AddComponentParameter(149, "State", item.EventStatus);
                    cellBuilder.CloseComponent();
                    cellBuilder.CloseElement();

                    // Cancelled events show their title struck through. The return stops the plain
                    // title below from being added a second time.
                    if (item.EventStatus == EventStatus.Cancelled)
                    {
                        cellBuilder.OpenElement(150, "span");
                        cellBuilder.OpenElement(151, "s");
                        cellBuilder.AddContent(152, item.EventTitle);
                        cellBuilder.CloseElement();
                        cellBuilder.CloseElement();
                        return;
                    }

                    cellBuilder.OpenElement(153, "span");
                    cellBuilder.AddContent(154, item.EventTitle);
                    cellBuilder.CloseElement();
                }
            }));
        builder.CloseComponent();

        // Rows start sorted by StartDate descending as the primary key (SortIndex 0) and by
        // EndDate descending as the secondary key. The filter menu is replaced with a date range
        // picker.
        builder.OpenComponent<DxGridDataColumn>(156);
        builder.AddComponentParameter(157, "FieldName", "StartDate");
        builder.AddComponentParameter(158, "Caption", "Start Datum");
        builder.AddComponentParameter(159, "DisplayFormat", "dd.MM.yy (ddd) HH:mm");
        builder.AddComponentParameter(160, "SortOrder", GridColumnSortOrder.Descending);
        builder.AddComponentParameter(161, "SortIndex", 0);
        builder.AddComponentParameter(162, "Width", "14%");
        builder.AddComponentParameter(163, "FilterRowEditorVisible", false);
        builder.AddComponentParameter(164, "FilterRowOperatorType", GridFilterRowOperatorType.GreaterOrEqual);
        builder.AddComponentParameter(165, "FilterMode", GridColumnFilterMode.DisplayText);
        builder.AddComponentParameter(166, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
        builder.AddAttribute(167, "FilterMenuTemplate",
            (RenderFragment<GridDataColumnFilterMenuTemplateContext>)(context => menuBuilder =>
            {
                menuBuilder.OpenComponent<GridDateTimeRangeFilterMenu>(168);
                menuBuilder.AddComponentParameter(169, "FilterContext", context);
                menuBuilder.CloseComponent();
            }));
        builder.CloseComponent();

        builder.OpenComponent<DxGridDataColumn>(171);
        builder.AddComponentParameter(172, "FieldName", "EndDate");
        builder.AddComponentParameter(173, "Caption", "Ende Datum");
        builder.AddComponentParameter(174, "DisplayFormat", "dd.MM.yy (ddd) HH:mm");
        builder.AddComponentParameter(175, "SortOrder", GridColumnSortOrder.Descending);
        builder.AddComponentParameter(176, "SortIndex", 1);
        builder.AddComponentParameter(177, "Width", "14%");
        builder.AddComponentParameter(178, "FilterRowEditorVisible", false);
        // The filter row operator is LessOrEqual here, against GreaterOrEqual on StartDate.
        builder.AddComponentParameter(179, "FilterRowOperatorType", GridFilterRowOperatorType.LessOrEqual);
        builder.AddComponentParameter(180, "FilterMode", GridColumnFilterMode.DisplayText);
        builder.AddComponentParameter(181, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
        builder.AddAttribute(182, "FilterMenuTemplate",
            (RenderFragment<GridDataColumnFilterMenuTemplateContext>)(context => menuBuilder =>
            {
                menuBuilder.OpenComponent<GridDateTimeRangeFilterMenu>(183);
                menuBuilder.AddComponentParameter(184, "FilterContext", context);
                menuBuilder.CloseComponent();
            }));
        builder.CloseComponent();

        // Like the attendee column: bound to ContactLastName for data operations, but the cell
        // shows the contact's first and last name.
        builder.OpenComponent<DxGridDataColumn>(186);
        builder.AddComponentParameter(187, "FieldName", "ContactLastName");
        builder.AddComponentParameter(188, "Caption", "Ansprechpartner");
        builder.AddComponentParameter(189, "FilterMode", GridColumnFilterMode.DisplayText);
        builder.AddComponentParameter(190, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
        builder.AddAttribute(191, "CellDisplayTemplate",
            (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cellBuilder =>
            {
                if (context.DataItem is AttendeeListDto item)
                {
                    cellBuilder.OpenElement(192, "span");
                    cellBuilder.AddContent(193, item.ContactFirstName + " " + item.ContactLastName);
                    cellBuilder.CloseElement();
                }
            }));
        builder.CloseComponent();

        // Plain location column with value-based filtering and the default cell display.
        builder.OpenComponent<DxGridDataColumn>(195);
        builder.AddComponentParameter(196, "FieldName", "LocationName");
        builder.AddComponentParameter(197, "FilterMode", GridColumnFilterMode.Value);
        builder.AddComponentParameter(198, "Caption", "Standort");
        builder.AddComponentParameter(199, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
        builder.CloseComponent();
    }

    /// <summary>
    /// Starts empty and is replaced in OnInitializedAsync before CreateDataSource first uses it.
    /// </summary>
    private List<int> _allowedLocations = new List<int>();
}
