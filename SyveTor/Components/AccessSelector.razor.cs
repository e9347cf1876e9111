/*
 * Shows a list of access entries in a DevExpress grid and keeps a two-way bound selection of them.
 * Selection coming from the parent is copied into an object list, and a re-render is queued. A row
 * click looks up the row's data item by its visible index and ignores locked items. Otherwise it
 * flips that row's selection in the grid and reports the current selection through
 * SelectedItemsChanged.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

public partial class AccessSelector
{
    private DxGrid _grid = default!;

    [Parameter]
    public bool Enabled { get; set; } = true;

    [Parameter]
    public IReadOnlyList<SelectAccessDto> Items { get; set; } = new List<SelectAccessDto>();

    [Parameter]
    public IEnumerable<SelectAccessDto> SelectedItems
    {
        // The list holds objects, so entries are cast to the DTO type on enumeration, and an entry
        // of another type throws.
        get => SelectedDataItems.Cast<SelectAccessDto>();
        set
        {
            _selectedItems = value;
            SelectedDataItems = value.ToList();
            InvokeAsync(StateHasChanged);
        }
    }

    private IReadOnlyList<object> SelectedDataItems { get; set; } = default!;

    private IEnumerable<SelectAccessDto> _selectedItems = new List<SelectAccessDto>();

    [Parameter]
    public EventCallback<IEnumerable<SelectAccessDto>> SelectedItemsChanged { get; set; }
    
    [Parameter]
    public bool ShowIconColumn { get; set; } = false;
    
    /// <summary>
    /// Disabling the selector switches it to single-row selection rather than making it read-only.
    /// </summary>
    private GridSelectionMode GridSelectionMode => Enabled ? GridSelectionMode.Multiple : GridSelectionMode.Single;

    private async Task OnRowClick(GridRowClickEventArgs obj)
    {
        var row = (SelectAccessDto)_grid.GetDataItem(obj.VisibleIndex)!;
        await ToggleRow(obj.VisibleIndex, row);
    }

    private async Task ToggleRow(int visibleIndex, SelectAccessDto item)
    {
        if (item.IsLocked)
        {
            return;
        }

        var selected = _grid.IsRowSelected(visibleIndex);

        await OnCheckedChanged(!selected, visibleIndex);
    }

    private async Task OnCheckedChanged(bool isSelected, int visibleIndex)
    {
        // The grid is updated first, so the parent is notified only after the row's new state is
        // set.
        _grid.SelectRow(visibleIndex, isSelected);
        await SelectedItemsChanged.InvokeAsync(SelectedItems);
    }
}
