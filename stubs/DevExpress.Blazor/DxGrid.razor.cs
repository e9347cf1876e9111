// Stand-in for the DevExpress.Blazor data grid (not served): pages, sorts, searches and filters its data as a query,
// selects rows, edits rows in a form and deletes them after a confirmation.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using DevExpress.Data.Filtering;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace DevExpress.Blazor;

public partial class DxGrid : ComponentBase, IGrid, IAsyncDisposable
{
    [Parameter] public object? Data { get; set; }
    [Parameter] public RenderFragment? Columns { get; set; }
    [Parameter] public string? KeyFieldName { get; set; }
    [Parameter] public GridSelectionMode SelectionMode { get; set; }
    [Parameter] public bool AllowSelectRowByClick { get; set; }
    [Parameter] public object? SelectedDataItem { get; set; }
    [Parameter] public EventCallback<object> SelectedDataItemChanged { get; set; }
    [Parameter] public IReadOnlyList<object> SelectedDataItems { get; set; } = [];
    [Parameter] public EventCallback<IReadOnlyList<object>> SelectedDataItemsChanged { get; set; }
    [Parameter] public int PageSize { get; set; } = 10;
    [Parameter] public bool PageSizeSelectorVisible { get; set; }
    [Parameter] public bool PageSizeSelectorAllRowsItemVisible { get; set; }
    [Parameter] public IReadOnlyList<int>? PageSizeSelectorItems { get; set; }
    [Parameter] public PagerNavigationMode PagerNavigationMode { get; set; }
    [Parameter] public bool PagerVisible { get; set; } = true;
    [Parameter] public bool PagerAutoHideNavButtons { get; set; } = true;
    [Parameter] public bool AllowSort { get; set; } = true;
    [Parameter] public bool AllowGroup { get; set; }
    [Parameter] public bool ShowGroupPanel { get; set; }
    [Parameter] public bool AllowColumnReorder { get; set; }
    [Parameter] public GridColumnResizeMode ColumnResizeMode { get; set; }
    [Parameter] public bool TextWrapEnabled { get; set; } = true;
    [Parameter] public bool HighlightRowOnHover { get; set; }
    [Parameter] public SizeMode? SizeMode { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public bool ShowFilterRow { get; set; }
    [Parameter] public GridFilterMenuButtonDisplayMode FilterMenuButtonDisplayMode { get; set; }
    [Parameter] public bool ShowSearchBox { get; set; }
    [Parameter] public string? SearchText { get; set; }
    [Parameter] public EventCallback<string> SearchTextChanged { get; set; }
    [Parameter] public int SearchBoxInputDelay { get; set; } = 500;
    [Parameter] public EventCallback<GridRowClickEventArgs> RowClick { get; set; }
    [Parameter] public EventCallback<GridRowClickEventArgs> RowDoubleClick { get; set; }
    [Parameter] public Action<GridCustomizeElementEventArgs>? CustomizeElement { get; set; }
    [Parameter] public RenderFragment<GridToolbarTemplateContext>? ToolbarTemplate { get; set; }
    [Parameter] public RenderFragment<GridDetailRowTemplateContext>? DetailRowTemplate { get; set; }
    [Parameter] public bool AutoCollapseDetailRow { get; set; }
    [Parameter] public GridEditMode EditMode { get; set; }
    [Parameter] public RenderFragment<GridEditFormTemplateContext>? EditFormTemplate { get; set; }
    [Parameter] public bool ValidationEnabled { get; set; } = true;
    [Parameter] public EventCallback<GridEditModelSavingEventArgs> EditModelSaving { get; set; }
    [Parameter] public EventCallback<GridDataItemDeletingEventArgs> DataItemDeleting { get; set; }
    [Parameter] public Func<GridPersistentLayoutEventArgs, Task>? LayoutAutoLoading { get; set; }
    [Parameter] public Func<GridPersistentLayoutEventArgs, Task>? LayoutAutoSaving { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public IDictionary<string, object>? Attributes { get; set; }

    /// <summary>
    /// Only the grid itself sets the page here, whereas DevExpress's DxGrid takes PageIndex as a
    /// parameter with a PageIndexChanged callback, so a parent can bind it.
    /// </summary>
    public int PageIndex { get; private set; }

    private readonly List<ComponentBase> _columns = [];
    private readonly Dictionary<string, CriteriaOperator> _criteria = [];
    private readonly Dictionary<string, string> _filterRow = [];
    private readonly HashSet<string> _hidden = [];
    private readonly HashSet<object> _expanded = [];
    private List<(string Field, bool Descending)>? _userSort;
    private IGridDataSource? _source;
    private object? _lastData, _lastSelected;
    private IReadOnlyList<object>? _lastSelectedItems;
    private int? _lastPageSize;
    private string? _lastSearchText, _searchText;
    private int _pageSize, _total, _updates;
    private IList _rows = Array.Empty<object>();
    private bool _needsLoad = true, _chooser;
    private CancellationTokenSource? _load, _searchDelay;
    private object? _editModel, _deleteItem;
    private bool _editIsNew;
    private DxGridDataColumn? _filterMenu;

    private IEnumerable<DxGridDataColumn> DataColumns => _columns.OfType<DxGridDataColumn>();
    private IEnumerable<ComponentBase> VisibleColumns => _columns.Where(c => c is not DxGridDataColumn d || d.Visible && !_hidden.Contains(d.FieldName));
    private int Skip => _pageSize > 0 ? PageIndex * _pageSize : 0;
    private int PageCount => _pageSize > 0 ? Math.Max(1, (_total + _pageSize - 1) / _pageSize) : 1;

    internal void AddColumn(ComponentBase column) { _columns.Add(column); ColumnChanged(); }
    internal void RemoveColumn(ComponentBase column) { if (_columns.Remove(column)) ColumnChanged(); }
    internal void ColumnChanged() { _needsLoad = true; StateHasChanged(); }

    protected override void OnParametersSet()
    {
        if (!ReferenceEquals(Data, _lastData)) { _lastData = Data; _source = GridQuery.ToSource(Data); _needsLoad = true; }
        if (PageSize != _lastPageSize) { _lastPageSize = _pageSize = PageSize; _needsLoad = true; }
        if (SearchText != _lastSearchText) { _lastSearchText = _searchText = SearchText; _needsLoad = true; }
        SelectedDataItems ??= [];
        if (!Equals(SelectedDataItem, _lastSelected)) SelectedDataItems = SelectedDataItem is null ? [] : [SelectedDataItem];
        else if (!ReferenceEquals(SelectedDataItems, _lastSelectedItems)) SelectedDataItem = SelectedDataItems.FirstOrDefault();
        (_lastSelected, _lastSelectedItems) = (SelectedDataItem, SelectedDataItems);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && LayoutAutoLoading is not null)
        {
            var args = new GridPersistentLayoutEventArgs();
            await LayoutAutoLoading(args);
            if (args.Layout is { } layout) ApplyLayout(layout);
        }
        if (!_needsLoad || _updates > 0) return;
        await LoadAsync();
        StateHasChanged();
    }

    private async Task LoadAsync()
    {
        _needsLoad = false;
        _load?.Cancel();
        var cts = _load = new CancellationTokenSource();
        if (_source is null) { (_rows, _total) = (Array.Empty<object>(), 0); return; }
        var filter = BuildFilter();
        var sort = CurrentSort().ToList();
        try
        {
            _total = await _source.GetItemCountAsync(new GridCustomDataSourceCountOptions { Apply = filter }, cts.Token);
            PageIndex = Math.Min(PageIndex, PageCount - 1);
            int skip = Skip, take = _pageSize > 0 ? _pageSize : int.MaxValue;
            _rows = await _source.GetItemsAsync(new GridCustomDataSourceItemsOptions { Apply = q => GridQuery.Page(GridQuery.Sort(filter(q), sort), skip, take) }, cts.Token);
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>Programmatic criteria, filter row values and the search text, as one function over the query.</summary>
    private Func<IQueryable, IQueryable> BuildFilter()
    {
        var criteria = _criteria.Values.ToList();
        var row = DataColumns.Where(c => c.Filterable && _filterRow.TryGetValue(c.FieldName, out var v) && !string.IsNullOrEmpty(v))
            .Select(c => (c.FieldName, c.FilterRowOperatorType, Text: _filterRow[c.FieldName])).ToList();
        var search = _searchText?.Trim();
        var searchFields = VisibleColumns.OfType<DxGridDataColumn>().Select(c => c.FieldName).ToList();
        return q =>
        {
            foreach (var c in criteria) q = CriteriaOperator.Where(q, c);
            foreach (var (field, op, text) in row) q = FilterRow(q, field, op, text);
            return string.IsNullOrEmpty(search) ? q : GridQuery.ContainsText(q, searchFields, search);
        };
    }

    /// <summary>Text columns keep rows containing the text; others compare with the typed value (a date matches its whole day).</summary>
    private static IQueryable FilterRow(IQueryable q, string field, GridFilterRowOperatorType? op, string text)
    {
        var type = GridQuery.FieldType(q.ElementType, field);
        // Text columns always keep rows containing the text, whatever op says, whereas DevExpress
        // applies the column's FilterRowOperatorType to text columns too, for example an exact
        // match.
        if (type is null || type == typeof(string)) return GridQuery.ContainsText(q, [field], text);
        var target = Nullable.GetUnderlyingType(type) ?? type;
        object? value;
        try { value = TypeDescriptor.GetConverter(target).ConvertFromString(null, CultureInfo.CurrentCulture, text); }
        catch (Exception) { return q; }
        if (op == GridFilterRowOperatorType.GreaterOrEqual) return CriteriaOperator.Where(q, new BinaryOperator(field, value, BinaryOperatorType.GreaterOrEqual));
        if (op == GridFilterRowOperatorType.LessOrEqual) return CriteriaOperator.Where(q, new BinaryOperator(field, value, BinaryOperatorType.LessOrEqual));
        // Any operator other than GreaterOrEqual and LessOrEqual, such as NotEqual or Greater,
        // falls through to this equality check in this stub, whereas DevExpress honours each
        // filter row operator type.
        if (value is not DateTime day) return CriteriaOperator.Where(q, new BinaryOperator(field, value, BinaryOperatorType.Equal));
        q = CriteriaOperator.Where(q, new BinaryOperator(field, day.Date, BinaryOperatorType.GreaterOrEqual));
        return CriteriaOperator.Where(q, new BinaryOperator(field, day.Date.AddDays(1), BinaryOperatorType.Less));
    }

    private IEnumerable<(string Field, bool Descending)> CurrentSort() => _userSort ?? DataColumns
        .Where(c => c.SortIndex >= 0 || c.SortOrder != GridColumnSortOrder.None)
        .OrderBy(c => c.SortIndex < 0 ? int.MaxValue : c.SortIndex)
        .Select(c => (c.FieldName, c.SortOrder == GridColumnSortOrder.Descending));

    private void Refresh()
    {
        _needsLoad = true;
        if (_updates == 0) _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>After a user's change of page, sort, search or columns: load and save the layout.</summary>
    private async Task UserChangedAsync()
    {
        await LoadAsync();
        if (LayoutAutoSaving is not null) await LayoutAutoSaving(new GridPersistentLayoutEventArgs { Layout = CurrentLayout() });
    }

    /// <summary>
    /// The saved layout holds only the page, page size, search text, user sort and hidden columns,
    /// whereas DevExpress's layout also keeps the filter criteria.
    /// </summary>
    private GridPersistentLayout CurrentLayout() => new()
    {
        PageIndex = PageIndex, PageSize = _pageSize, SearchText = _searchText,
        Sort = _userSort?.Select(s => (s.Descending ? "-" : "") + s.Field).ToList() ?? [],
        HiddenColumns = [.. _hidden],
    };

    private void ApplyLayout(GridPersistentLayout layout)
    {
        (PageIndex, _searchText) = (layout.PageIndex, layout.SearchText);
        if (layout.PageSize >= 0) _pageSize = layout.PageSize;
        if (layout.Sort.Count > 0) _userSort = layout.Sort.Select(s => (s.TrimStart('-'), s.StartsWith('-'))).ToList();
        _hidden.UnionWith(layout.HiddenColumns);
        _needsLoad = true;
    }

    private async Task SortAsync(DxGridDataColumn column)
    {
        if (!AllowSort || column.AllowSort == false) return;
        var first = CurrentSort().FirstOrDefault();
        // Each click sorts by this one column, ascending unless it already leads ascending. Unlike
        // DevExpress, Shift-click adds no further sort column and Ctrl-click does not clear the
        // sort.
        _userSort = [(column.FieldName, first.Field == column.FieldName && !first.Descending)];
        await UserChangedAsync();
    }

    private async Task GoToPageAsync(int index)
    {
        PageIndex = Math.Clamp(index, 0, PageCount - 1);
        await UserChangedAsync();
    }

    private async Task SetPageSizeAsync(ChangeEventArgs e)
    {
        _pageSize = int.Parse((string)e.Value!);
        PageIndex = 0;
        await UserChangedAsync();
    }

    private async Task OnSearchInputAsync(ChangeEventArgs e)
    {
        _searchDelay?.Cancel();
        var cts = _searchDelay = new CancellationTokenSource();
        try { await Task.Delay(SearchBoxInputDelay, cts.Token); }
        catch (OperationCanceledException) { return; }
        _searchText = (string?)e.Value;
        PageIndex = 0;
        await SearchTextChanged.InvokeAsync(_searchText);
        await UserChangedAsync();
    }

    private async Task OnFilterRowChangedAsync(DxGridDataColumn column, ChangeEventArgs e)
    {
        _filterRow[column.FieldName] = (string?)e.Value ?? "";
        PageIndex = 0;
        await LoadAsync();
    }

    private async Task ToggleColumnAsync(DxGridDataColumn column)
    {
        if (!_hidden.Remove(column.FieldName)) _hidden.Add(column.FieldName);
        await UserChangedAsync();
    }

    // Selection: rows are told apart by KeyFieldName, as each load brings new row objects.
    private object Key(object item) => (KeyFieldName is null ? item : GridQuery.Get(item, KeyFieldName)) ?? item;
    private bool IsSelected(object item) => SelectedDataItems.Any(s => Equals(Key(s), Key(item)));

    private async Task SetSelectionAsync(IReadOnlyList<object> items)
    {
        SelectedDataItems = _lastSelectedItems = items;
        SelectedDataItem = _lastSelected = items.FirstOrDefault();
        await SelectedDataItemChanged.InvokeAsync(SelectedDataItem);
        await SelectedDataItemsChanged.InvokeAsync(SelectedDataItems);
        StateHasChanged();
    }

    private Task SelectAsync(object item, bool selected) =>
        SetSelectionAsync(!selected ? SelectedDataItems.Where(s => !Equals(Key(s), Key(item))).ToList()
            : SelectionMode == GridSelectionMode.Single ? [item]
            : IsSelected(item) ? SelectedDataItems : [.. SelectedDataItems, item]);

    private Task SelectAllAsync(bool selected) => SetSelectionAsync(selected ? _rows.Cast<object>().ToList() : []);

    private async Task OnRowClickAsync(MouseEventArgs e, object item, int visibleIndex)
    {
        // In Multiple mode a Ctrl-click toggles the row, and any other click selects only that
        // row. Shift-click selects no range here, unlike DevExpress.
        if (AllowSelectRowByClick)
            await (SelectionMode == GridSelectionMode.Multiple && e.CtrlKey ? SelectAsync(item, !IsSelected(item)) : SetSelectionAsync([item]));
        await RowClick.InvokeAsync(new GridRowClickEventArgs(this, visibleIndex, e.CtrlKey));
    }

    private void ToggleDetail(object item)
    {
        var key = Key(item);
        if (_expanded.Remove(key)) return;
        if (AutoCollapseDetailRow) _expanded.Clear();
        _expanded.Add(key);
    }

    private string? RowCss(object item, int visibleIndex, out string? style)
    {
        var css = IsSelected(item) ? "dxbl-grid-selected-row table-active" : null;
        style = null;
        if (CustomizeElement is null) return css;
        var args = new GridCustomizeElementEventArgs(this, GridElementType.DataRow, visibleIndex);
        CustomizeElement(args);
        style = args.Style;
        return $"{css} {args.CssClass}".Trim();
    }

    private async Task SaveEditAsync()
    {
        // The form closes and the data reloads whatever the handler sets, whereas in DevExpress a
        // handler can cancel the event to keep the edit form open.
        await EditModelSaving.InvokeAsync(new GridEditModelSavingEventArgs(_editModel!, _editIsNew));
        _editModel = null;
        await LoadAsync();
    }

    private async Task DeleteAsync()
    {
        var args = new GridDataItemDeletingEventArgs(_deleteItem!) { Reload = true };
        _deleteItem = null;
        await DataItemDeleting.InvokeAsync(args);
        if (args.Reload) await LoadAsync();
    }

    private static readonly MethodInfo Clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic)!;

    public void Reload() => Refresh();
    public void BeginUpdate() => _updates++;
    public void EndUpdate() { if (--_updates == 0 && _needsLoad) Refresh(); }

    public void SetFieldFilterCriteria(string fieldName, CriteriaOperator? criteria)
    {
        if (criteria is null) _criteria.Remove(fieldName); else _criteria[fieldName] = criteria;
        PageIndex = 0;
        Refresh();
    }

    internal CriteriaOperator? GetFieldFilterCriteria(string fieldName) => _criteria.GetValueOrDefault(fieldName);

    public object? GetDataItem(int visibleIndex) =>
        visibleIndex - Skip is var i && i >= 0 && i < _rows.Count ? _rows[i] : null;

    public object? GetRowValue(int visibleIndex, string fieldName) => GridQuery.Get(GetDataItem(visibleIndex), fieldName);

    public bool IsRowSelected(int visibleIndex) => GetDataItem(visibleIndex) is { } item && IsSelected(item);

    public void SelectRow(int visibleIndex, bool selected)
    {
        if (GetDataItem(visibleIndex) is { } item) _ = InvokeAsync(() => SelectAsync(item, selected));
    }

    public void ClearSelection() => _ = InvokeAsync(() => SetSelectionAsync([]));
    public Task DeselectAllAsync() => InvokeAsync(() => SetSelectionAsync([]));
    public void ShowColumnChooser() => _ = InvokeAsync(() => { _chooser = true; StateHasChanged(); });
    public void ShowDataItemDeleteConfirmation(object dataItem) => _ = InvokeAsync(() => { _deleteItem = dataItem; StateHasChanged(); });

    public Task StartEditNewRowAsync() => StartEditAsync(Activator.CreateInstance(_source!.ElementType)!, true);
    /// <summary>
    /// The fieldName argument is ignored here, whereas DevExpress focuses that column's editor when
    /// the form opens.
    /// </summary>
    public Task StartEditDataItemAsync(object dataItem, string? fieldName = null) => StartEditAsync(Clone.Invoke(dataItem, null)!, false);
    public Task CancelEditAsync() => InvokeAsync(() => { _editModel = null; StateHasChanged(); });

    private Task StartEditAsync(object model, bool isNew) => InvokeAsync(() => { (_editModel, _editIsNew) = (model, isNew); StateHasChanged(); });

    public ValueTask DisposeAsync()
    {
        _load?.Cancel();
        _searchDelay?.Cancel();
        return ValueTask.CompletedTask;
    }
}
