#pragma warning disable 1591

namespace SyveTor.Components.Pages.Events
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using DevExpress.Blazor;
    using Mapster;
    using DevExpress.Blazor.Localization;
    using DevExpress.Data.Filtering;
    using Microsoft.EntityFrameworkCore;
    using System.Linq.Expressions;
    using SyveTor.Components.Shared;
    using SyveTor.Data;
    using SyveTor.Helpers;
    using SyveTor.Services;
    using SyveTor.Shared.Entities;
    using SyveTor.Shared.Filter;
    using SyveTor.Shared.TransferObjects;
    using EventStatus = SyveTor.Shared.Entities.EventStatus;
    using SyveTor.Shared.Helpers;
    using SyveTor.Shared.States;
    using DevExpress.Blazor.Internal;
    using System.Globalization;
    using System.ComponentModel;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Identity;

    /// <summary>
    /// The page is only served to signed-in users at /events.
    /// </summary>
    [Microsoft.AspNetCore.Components.RouteAttribute("/events")]
    [Microsoft.AspNetCore.Authorization.AuthorizeAttribute]
    public class EventListPage : Microsoft.AspNetCore.Components.ComponentBase, System.IDisposable
    {
    [Inject]
    private ToastService Toast { get; set; }
    [Inject]
    private EventService Service { get; set; }

    [Inject]
    private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

    [Inject]
    private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    private GridStateProvider GridStateProvider { get; set; }
    [Inject]
    private UserManager<ApplicationUser> UserManager { get; set; }

    /// <summary>
    /// The filter belongs to GridStateProvider, so its values outlive this page. The cast gives
    /// null for any other filter type.
    /// </summary>
    private EventFilter Filter => GridStateProvider.EventGridData.Filter as EventFilter;
    private GridDataSource<EventListDto> GridDataSource { get; set; }

    private object SelectedItem { get; set; }
    private EventListDto SelectedEvent => SelectedItem as EventListDto;

    public bool PreRendered { get; set; }
    
    /// <summary>
    /// There is one context for the whole life of the page. It is created here so it exists before
    /// OnInitializedAsync queries, the grid's data source reads through it, and Dispose releases
    /// it.
    /// </summary>
    protected override void OnInitialized()
    {
        _dbContext = ContextFactory.CreateDbContext();
    }

    protected override async Task OnInitializedAsync()
    {
        _authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        // The Aktion button and the row double-click only lead anywhere for Admin or Superuser.
        _actionButtonEnabled = _authState.User.IsInRole("Admin") || _authState.User.IsInRole("Superuser");

        // These are the location ids assigned to the signed-in user, matched by user name. They
        // are read once and kept for every later reload.
        _allowedLocations = _dbContext.Users
            .Include(user => user.AssignedLocations)
            .Where(user => user.UserName == _authState.User.Identity.Name)
            .SelectMany(p => p.AssignedLocations)
            .Select(location => location.Id).ToList();
        
        // Any change to a filter property rebuilds the data source and reloads the grid. Dispose
        // has to detach this, because the filter lives on after the page.
        Filter.PropertyChanged += OnFilterChanged;

        CreateDataSource();
    }


    /// <summary>
    /// The grid is only built after the first render. Setting PreRendered and calling
    /// StateHasChanged causes a second render that replaces Loading with the grid.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            PreRendered = true;
            StateHasChanged();
        }
    }

    /// <summary>
    /// The data source is rebuilt on every reload from the current Filter and the stored location
    /// ids.
    /// </summary>
    private void CreateDataSource()
    {
        var queryable = _dbContext.GetEventList(Filter, _allowedLocations);
        GridDataSource = new GridDataSource<EventListDto>(queryable);
    }



    /// <summary>
    /// Order matters: the new source must exist before Reload. InvokeAsync is used because the
    /// filter's event can arrive outside the component's dispatcher.
    /// </summary>
    void GridReloadData()
    {
        CreateDataSource();
        _grid.Reload();
        InvokeAsync(StateHasChanged);
    }

    void OnFilterChanged(object sender, PropertyChangedEventArgs e)
    {
        GridReloadData();
    }

    /// <summary>
    /// The handler must come off the filter, which outlives the page, before the context is
    /// disposed.
    /// </summary>
    public void Dispose()
    {
        Filter.PropertyChanged -= OnFilterChanged;
        _dbContext?.Dispose();
    }


    DxGrid _grid;
    private ApplicationDbContext _dbContext;
    private List<int> _allowedLocations = new();
    private AuthenticationState _authState;
    private bool _actionButtonEnabled;
    private RequestDialog _deleteDialog;

    /// <summary>
    /// Cancelling does nothing. On success the grid reloads and a toast confirms; any error only
    /// appears as a toast and is not rethrown.
    /// </summary>
    async Task OnDeleteDialogClose(bool submit)
    {
        if (!submit)
            return;

        try
        {
            await Service.DeleteAsync(SelectedEvent.Id);
            GridReloadData();
            Toast.ShowInfo("Der Termin wurde gelöscht");
        }
        catch (Exception ex)
        {
            Toast.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// When the filter names a location, the new-event route carries Id 0 followed by that
    /// location.
    /// </summary>
    void CreateNew()
    {
        if (Filter.LocationId > 0)
            NavigationManager.NavigateTo($"/edit/event/0/{Filter.LocationId}");
        else
            NavigationManager.NavigateTo("/edit/event/");
    }
    void CloneSelected()
    {
        NavigationManager.NavigateTo($"/clone/event/{SelectedEvent.Id}");
    }

    void EditSelected()
    {
        if (SelectedItem != null)
            NavigationManager.NavigateTo($"/edit/event/{SelectedEvent.Id}");
    }

    /// <summary>
    /// This is also the row double-click. It only navigates for users with the action right and
    /// while a row is selected.
    /// </summary>
    void ActionSelected()
    {
        if (SelectedItem != null && _actionButtonEnabled)
            NavigationManager.NavigateTo($"/action/event/{SelectedEvent.Id}");
    }

    /// <summary>
    /// The delete dialog is only rendered while an item is selected, so without a selection nothing
    /// opens.
    /// </summary>
    void DeleteSelected()
    {
        if (SelectedItem == null)
            return;

        _deleteDialog.Show();
    }

    void ColumnChooserButton_Click(ToolbarItemClickEventArgs arg)
    {
        _grid.ShowColumnChooser();
    }

    private bool ShowGroupPanel { get; set; } = false;
    void GroupingButton_Click(ToolbarItemClickEventArgs obj)
    {
        ShowGroupPanel = !ShowGroupPanel;
        StateHasChanged();
    }

    /// <summary>
    /// This uses the same "event-grid" key as layout loading and saving. The group panel flag is
    /// page state, so it is reset here by hand.
    /// </summary>
    async Task ResetLayoutButton_Click(ToolbarItemClickEventArgs obj)
    {
        await GridStateProvider.ResetLayout("event-grid");
        ShowGroupPanel = false;
        StateHasChanged();
    }

    /// <summary>
    /// The first argument bounds StartDate from above (exclusive) and the second bounds EndDate
    /// from below (inclusive). A row shows when the event overlaps that span. A null argument
    /// clears the criteria on that column, and BeginUpdate/EndUpdate apply both changes as one.
    /// </summary>
    private void ApplyDateTimeFilter(DateTime? startDate = null, DateTime? endDate = null)
    {
        _grid.BeginUpdate();
        _grid.SetFieldFilterCriteria("StartDate", startDate == null ? null : CriteriaOperator.FromLambda<EventListDto>(e => e.StartDate < startDate));
        _grid.SetFieldFilterCriteria("EndDate", endDate == null ? null : CriteriaOperator.FromLambda<EventListDto>(e => e.EndDate >= endDate));
        _grid.EndUpdate();
    }

    /// <summary>
    /// For 10 Mar this shows events starting before 11 Mar 00:00 and ending at or after 10 Mar
    /// 00:00.
    /// </summary>
    void FilterTodayClick()
    {
        var todayStart = DateTime.Today;
        var todayEnd = todayStart.AddDays(1);

        ApplyDateTimeFilter(todayEnd, todayStart);
    }    
    void FilterWeekClick()
    {
        var todayStart = DateTime.Today;
        // Weeks start on Monday with week 1 holding 1 January, matching DateTimeHelper. So for 1
        // Jan 2025, a Wednesday, the span is 30 Dec 2024 up to 6 Jan 2025 00:00, the end being
        // exclusive.
        var weekNumber = Calendar.ReadOnly(CultureInfo.CurrentCulture.Calendar).GetWeekOfYear(todayStart, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
        var firstDayOfWeek = DateTimeHelper.FirstDateOfWeek(todayStart.Year, weekNumber);
        var lastDayOfWeek = DateTimeHelper.LastDateOfWeek(todayStart.Year, weekNumber).AddDays(1);
        ApplyDateTimeFilter(lastDayOfWeek, firstDayOfWeek);
    }
    void FilterAllClick()
    {
        ApplyDateTimeFilter();
    }

    /// <summary>
    /// The tree is built by hand. Each sequence number must stay the same at its call site on every
    /// render so diffing can match frames; gaps between numbers are allowed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");

        builder.OpenComponent<PageHeader>(2);
        builder.AddComponentParameter(3, "Title", "Termine");
        builder.CloseComponent();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "col-12");

        // Until the first render has run, only the Loading component is shown.
        if (PreRendered)
        {
            builder.OpenComponent<DxGrid>(7);
            builder.AddComponentParameter(8, "id", "event-grid");
            builder.AddComponentParameter(9, "Data", GridDataSource);
            builder.AddComponentParameter(10, "AutoCollapseDetailRow", true);
            builder.AddComponentParameter(11, "AllowSort", true);
            builder.AddComponentParameter(12, "HighlightRowOnHover", true);
            builder.AddComponentParameter(13, "AllowGroup", true);
            builder.AddComponentParameter(14, "ShowGroupPanel", ShowGroupPanel);
            builder.AddComponentParameter(15, "SelectionMode", GridSelectionMode.Single);
            builder.AddComponentParameter(16, "AllowSelectRowByClick", true);
            // A double-click opens the action page, not the edit page.
            builder.AddComponentParameter(17, "RowDoubleClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, ActionSelected));
            // Layout is loaded and saved under the same key that ResetLayout clears.
            builder.AddComponentParameter(18, "LayoutAutoLoading", new Func<GridPersistentLayoutEventArgs, Task>(arg => GridStateProvider.LoadGridLayout(arg, "event-grid")));
            builder.AddComponentParameter(19, "LayoutAutoSaving", new Func<GridPersistentLayoutEventArgs, Task>(arg => GridStateProvider.SaveGridLayout(arg, "event-grid")));
            // The grid's own search box waits 2000 ms before it applies text bound to
            // Filter.FilterText.
            builder.AddComponentParameter(20, "SearchBoxInputDelay", 2000);
            builder.AddComponentParameter(21, "bind-SearchText", Filter.FilterText);
            builder.AddComponentParameter(22, "PagerNavigationMode", PagerNavigationMode.NumericButtons);
            builder.AddComponentParameter(23, "PageSizeSelectorVisible", true);
            builder.AddComponentParameter(24, "PageSizeSelectorAllRowsItemVisible", false);
            builder.AddComponentParameter(25, "PageSizeSelectorItems", ComponentsSettings.DefaultPageSizes);
            builder.AddComponentParameter(26, "PageSize", 10);
            builder.AddComponentParameter(27, "SelectedDataItem", SelectedItem);
            // The selection is kept in SelectedItem. The toolbar buttons and the delete dialog
            // depend on it.
            builder.AddComponentParameter(28, "SelectedDataItemChanged", EventCallback.Factory.Create<object>(this, value => { SelectedItem = value; }));

            builder.AddAttribute(29, "ToolbarTemplate", (RenderFragment<GridToolbarTemplateContext>)(context => toolbar =>
            {
                toolbar.OpenComponent<DxToolbar>(30);
                toolbar.AddComponentParameter(31, "ItemRenderStyleMode", ToolbarRenderStyleMode.Contained);
                toolbar.AddAttribute(32, "ChildContent", (RenderFragment)(items =>
                {
                    items.OpenComponent<DxToolbarItem>(33);
                    items.AddComponentParameter(34, "Text", "Aktion");
                    items.AddComponentParameter(35, "BeginGroup", true);
                    items.AddComponentParameter(36, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ActionSelected));
                    items.AddComponentParameter(37, "IconCssClass", "fas fa-location-arrow");
                    // Aktion needs both a selected row and the action right, the same test as in
                    // ActionSelected.
                    items.AddComponentParameter(38, "Enabled", SelectedItem != null && _actionButtonEnabled);
                    items.AddComponentParameter(39, "RenderStyle", ButtonRenderStyle.Secondary);
                    items.CloseComponent();

                    items.OpenComponent<DxToolbarItem>(41);
                    items.AddComponentParameter(42, "Text", "Neu");
                    items.AddComponentParameter(43, "BeginGroup", true);
                    items.AddComponentParameter(44, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, CreateNew));
                    items.AddComponentParameter(45, "IconCssClass", "fas fa-plus");
                    items.AddComponentParameter(46, "RenderStyle", ButtonRenderStyle.Primary);
                    items.CloseComponent();

                    items.OpenComponent<DxToolbarItem>(48);
                    items.AddComponentParameter(49, "Text", "Bearbeiten");
                    items.AddComponentParameter(50, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, EditSelected));
                    items.AddComponentParameter(51, "IconCssClass", "fas fa-pen");
                    items.AddComponentParameter(52, "Enabled", SelectedItem != null);
                    items.AddComponentParameter(53, "RenderStyle", ButtonRenderStyle.Secondary);
                    items.CloseComponent();

                    items.OpenComponent<DxToolbarItem>(55);
                    items.AddComponentParameter(56, "Text", "Duplizieren");
                    items.AddComponentParameter(57, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, CloneSelected));
                    items.AddComponentParameter(58, "IconCssClass", "fas fa-clone");
                    items.AddComponentParameter(59, "Enabled", SelectedItem != null);
                    items.AddComponentParameter(60, "RenderStyle", ButtonRenderStyle.Secondary);
                    items.CloseComponent();

                    items.OpenComponent<DxToolbarItem>(62);
                    items.AddComponentParameter(63, "Text", "Löschen");
                    items.AddComponentParameter(64, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, DeleteSelected));
                    items.AddComponentParameter(65, "IconCssClass", "fas fa-trash");
                    items.AddComponentParameter(66, "Enabled", SelectedItem != null);
                    items.AddComponentParameter(67, "RenderStyle", ButtonRenderStyle.Secondary);
                    items.CloseComponent();

                    items.OpenComponent<DxToolbarItem>(69);
                    items.AddComponentParameter(70, "Text", "");
                    items.AddComponentParameter(71, "BeginGroup", true);
                    items.AddComponentParameter(72, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, GridReloadData));
                    items.AddComponentParameter(73, "IconCssClass", "fas fa-sync");
                    items.AddComponentParameter(74, "RenderStyle", ButtonRenderStyle.Secondary);
                    items.CloseComponent();

                    items.OpenComponent<DxToolbarItem>(76);
                    items.AddComponentParameter(77, "Text", "Heute");
                    items.AddComponentParameter(78, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, FilterTodayClick));
                    items.AddComponentParameter(79, "RenderStyle", ButtonRenderStyle.Secondary);
                    items.AddComponentParameter(80, "BeginGroup", true);
                    items.CloseComponent();

                    items.OpenComponent<DxToolbarItem>(82);
                    items.AddComponentParameter(83, "Text", "Woche");
                    items.AddComponentParameter(84, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, FilterWeekClick));
                    items.AddComponentParameter(85, "RenderStyle", ButtonRenderStyle.Secondary);
                    items.CloseComponent();

                    items.OpenComponent<DxToolbarItem>(87);
                    items.AddComponentParameter(88, "Text", "Alle");
                    items.AddComponentParameter(89, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, FilterAllClick));
                    items.AddComponentParameter(90, "RenderStyle", ButtonRenderStyle.Secondary);
                    items.CloseComponent();

                    items.OpenComponent<DxToolbarItem>(92);
                    items.AddComponentParameter(93, "Alignment", ToolbarItemAlignment.Right);
                    items.AddComponentParameter(94, "Text", "");
                    items.AddComponentParameter(95, "BeginGroup", true);
                    items.AddComponentParameter(96, "RenderStyle", ButtonRenderStyle.Secondary);
                    items.AddComponentParameter(97, "Tooltip", "Spaltenauswahl anzeigen");
                    items.AddComponentParameter(98, "IconCssClass", "fas fa-fw fa-columns");
                    items.AddComponentParameter(99, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ColumnChooserButton_Click));
                    items.CloseComponent();

                    items.OpenComponent<DxToolbarItem>(101);
                    items.AddComponentParameter(102, "Alignment", ToolbarItemAlignment.Right);
                    items.AddComponentParameter(103, "Text", "");
                    items.AddComponentParameter(104, "RenderStyle", ButtonRenderStyle.Secondary);
                    items.AddComponentParameter(105, "Tooltip", "Daten Gruppierung anzeigen");
                    items.AddComponentParameter(106, "IconCssClass", "fas fa-fw fa-layer-group");
                    items.AddComponentParameter(107, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, GroupingButton_Click));
                    items.CloseComponent();

                    items.OpenComponent<DxToolbarItem>(109);
                    items.AddComponentParameter(110, "Alignment", ToolbarItemAlignment.Right);
                    items.AddComponentParameter(111, "Text", "");
                    items.AddComponentParameter(112, "RenderStyle", ButtonRenderStyle.Secondary);
                    items.AddComponentParameter(113, "Tooltip", "Layout zurücksetzen");
                    items.AddComponentParameter(114, "IconCssClass", "fas fa-fw fa-xmark");
                    items.AddComponentParameter(115, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ResetLayoutButton_Click));
                    items.CloseComponent();

                    items.OpenComponent<DxToolbarItem>(117);
                    items.AddComponentParameter(118, "BeginGroup", true);
                    items.AddComponentParameter(119, "Alignment", ToolbarItemAlignment.Right);
                    items.AddAttribute(120, "Template", (RenderFragment<IToolbarItemInfo>)(_ => search =>
                    {
                        search.OpenComponent<DxTextBox>(121);
                        search.AddComponentParameter(122, "BindValueMode", BindValueMode.OnDelayedInput);
                        // The search box writes Filter.FilterText after 1000 ms without input.
                        // When the filter raises PropertyChanged, OnFilterChanged reloads the
                        // grid.
                        search.AddComponentParameter(123, "InputDelay", (int?)1000);
                        search.AddComponentParameter(124, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
                        search.AddComponentParameter(125, "NullText", "Suche");
                        search.AddComponentParameter(126, "Text", Filter.FilterText);
                        search.AddComponentParameter(127, "TextChanged", EventCallback.Factory.Create<string>(this, value => { Filter.FilterText = value; }));
                        search.AddComponentParameter(128, "TextExpression", (Expression<Func<string>>)(() => Filter.FilterText));
                        search.AddAttribute(129, "Buttons", (RenderFragment)(buttons =>
                        {
                            buttons.OpenComponent<DxEditorButton>(130);
                            buttons.AddComponentParameter(131, "IconCssClass", "fas fa-search");
                            buttons.AddComponentParameter(132, "Tooltip", "Suchen");
                            buttons.CloseComponent();
                        }));
                        search.CloseComponent();
                    }));
                    items.CloseComponent();
                }));
                toolbar.CloseComponent();
            }));

            builder.AddAttribute(133, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<DxGridSelectionColumn>(134);
                columns.AddComponentParameter(135, "Width", "30px");
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(137);
                columns.AddComponentParameter(138, "Width", "55px");
                // The status column can't be sorted or grouped, and it is filtered by value from
                // its menu only.
                columns.AddComponentParameter(139, "AllowSort", (bool?)false);
                columns.AddComponentParameter(140, "AllowGroup", (bool?)false);
                columns.AddComponentParameter(141, "FilterRowEditorVisible", false);
                columns.AddComponentParameter(142, "FieldName", "Status");
                columns.AddComponentParameter(143, "FilterMode", GridColumnFilterMode.Value);
                columns.AddComponentParameter(144, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
                columns.AddAttribute(145, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
                {
                    if (context.DataItem is EventListDto item)
                    {
                        cell.OpenElement(146, "span");
                        cell.AddAttribute(147, "class", "p-1");
                        cell.OpenComponent<EventStatusIcon>(148);
                        cell.AddComponentParameter(149, "State", item.Status);
                        cell.CloseComponent();
                        cell.CloseElement();
                        // A key icon marks events that have accesses.
                        if (item.HasAccesses)
                            cell.AddMarkupContent(150, "<span class=\"fa-solid fa-key\" title=\"Termin enthält Zutrittsbereiche\"></span>");
                    }
                }));
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(152);
                columns.AddComponentParameter(153, "FieldName", "Description");
                columns.AddComponentParameter(154, "Caption", "Beschreibung");
                columns.AddComponentParameter(155, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Never);
                columns.AddAttribute(156, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
                {
                    if (context.DataItem is EventListDto item)
                    {
                        // Cancelled events are shown struck through. The return skips the plain
                        // rendering below.
                        if (item.Status == EventStatus.Cancelled)
                        {
                            cell.OpenElement(157, "span");
                            cell.OpenElement(158, "s");
                            cell.AddContent(159, item.Description);
                            cell.CloseElement();
                            cell.CloseElement();
                            return;
                        }
                        cell.OpenElement(160, "span");
                        cell.AddContent(161, item.Description);
                        cell.CloseElement();
                    }
                }));
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(163);
                columns.AddComponentParameter(164, "FieldName", "StartDate");
                columns.AddComponentParameter(165, "Caption", "Start Datum");
                columns.AddComponentParameter(166, "DisplayFormat", "dd.MM.yy (ddd) HH:mm");
                // By default the list is sorted by start descending, then by end descending.
                columns.AddComponentParameter(167, "SortOrder", GridColumnSortOrder.Descending);
                columns.AddComponentParameter(168, "SortIndex", 0);
                columns.AddComponentParameter(169, "Width", "14%");
                columns.AddComponentParameter(170, "FilterRowEditorVisible", false);
                columns.AddComponentParameter(171, "FilterRowOperatorType", GridFilterRowOperatorType.GreaterOrEqual);
                columns.AddComponentParameter(172, "FilterMode", GridColumnFilterMode.Value);
                columns.AddComponentParameter(173, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
                // The date columns are filtered by a range menu, not by the filter row.
                columns.AddAttribute(174, "FilterMenuTemplate", (RenderFragment<GridDataColumnFilterMenuTemplateContext>)(context => menu =>
                {
                    menu.OpenComponent<GridDateTimeRangeFilterMenu>(175);
                    menu.AddComponentParameter(176, "FilterContext", context);
                    menu.CloseComponent();
                }));
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(178);
                columns.AddComponentParameter(179, "FieldName", "EndDate");
                columns.AddComponentParameter(180, "Caption", "Ende Datum");
                columns.AddComponentParameter(181, "DisplayFormat", "dd.MM.yy (ddd) HH:mm");
                columns.AddComponentParameter(182, "SortOrder", GridColumnSortOrder.Descending);
                columns.AddComponentParameter(183, "SortIndex", 1);
                columns.AddComponentParameter(184, "Width", "14%");
                columns.AddComponentParameter(185, "FilterRowEditorVisible", false);
                columns.AddComponentParameter(186, "FilterRowOperatorType", GridFilterRowOperatorType.LessOrEqual);
                columns.AddComponentParameter(187, "FilterMode", GridColumnFilterMode.Value);
                columns.AddComponentParameter(188, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
                columns.AddAttribute(189, "FilterMenuTemplate", (RenderFragment<GridDataColumnFilterMenuTemplateContext>)(context => menu =>
                {
                    menu.OpenComponent<GridDateTimeRangeFilterMenu>(190);
                    menu.AddComponentParameter(191, "FilterContext", context);
                    menu.CloseComponent();
                }));
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(193);
                // The column sorts and filters by last name but shows first name and last name.
                columns.AddComponentParameter(194, "FieldName", "ContactPersonLastName");
                columns.AddComponentParameter(195, "Caption", "Ansprechpartner");
                columns.AddComponentParameter(196, "FilterMode", GridColumnFilterMode.Value);
                columns.AddComponentParameter(197, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
                columns.AddAttribute(198, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
                {
                    if (context.DataItem is EventListDto item)
                    {
                        cell.OpenElement(199, "span");
                        cell.AddContent(200, item.ContactPersonFirstName + " " + item.ContactPersonLastName);
                        cell.CloseElement();
                    }
                }));
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(202);
                columns.AddComponentParameter(203, "FieldName", "LocationName");
                columns.AddComponentParameter(204, "FilterMode", GridColumnFilterMode.DisplayText);
                columns.AddComponentParameter(205, "Caption", "Standort");
                columns.AddComponentParameter(206, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
                columns.CloseComponent();
            }));

            // The detail row lists the attendees of the expanded event. AutoCollapseDetailRow
            // keeps only one open at a time.
            builder.AddAttribute(207, "DetailRowTemplate", (RenderFragment<GridDetailRowTemplateContext>)(context => detail =>
            {
                if (context.DataItem is EventListDto item)
                {
                    detail.OpenComponent<EventListAttendeeDetail>(208);
                    detail.AddComponentParameter(209, "Event", item);
                    detail.CloseComponent();
                }
            }));

            // _grid is only set once the grid has rendered, which happens after PreRendered turns
            // true.
            builder.AddComponentReferenceCapture(210, value => _grid = (DxGrid)value);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<Loading>(211);
            builder.CloseComponent();
        }

        // The dialog only exists while a row is selected. Its reference is captured for
        // DeleteSelected, and its text shows the selected description.
        if (SelectedItem != null)
        {
            builder.OpenComponent<RequestDialog>(212);
            builder.AddComponentParameter(213, "OnClose", EventCallback.Factory.Create<bool>(this, OnDeleteDialogClose));
            builder.AddAttribute(214, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenElement(215, "p");
                dialog.AddContent(216, "Wollen Sie den Termin ");
                dialog.OpenElement(217, "strong");
                dialog.AddContent(218, SelectedEvent.Description);
                dialog.CloseElement();
                dialog.AddMarkupContent(219, " unwiederuflich löschen?");
                dialog.CloseElement();
            }));
            builder.AddComponentReferenceCapture(220, value => _deleteDialog = (RequestDialog)value);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
    }
    }
}
