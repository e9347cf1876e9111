// Stand-in for the DevExpress.Blazor grid columns (not served): they render nothing and register with the grid around them.
using Microsoft.AspNetCore.Components;

namespace DevExpress.Blazor;

public class DxGridDataColumn : ComponentBase, IDisposable
{
    [CascadingParameter] internal DxGrid Grid { get; set; } = null!;
    [Parameter] public string FieldName { get; set; } = "";
    [Parameter] public string? Caption { get; set; }
    [Parameter] public RenderFragment<GridDataColumnCellDisplayTemplateContext>? CellDisplayTemplate { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public int SortIndex { get; set; } = -1;
    [Parameter] public GridColumnSortOrder SortOrder { get; set; }
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public GridFilterMenuButtonDisplayMode? FilterMenuButtonDisplayMode { get; set; }
    [Parameter] public bool? AllowSort { get; set; }
    [Parameter] public GridColumnFilterMode? FilterMode { get; set; }
    [Parameter] public string? DisplayFormat { get; set; }
    [Parameter] public bool FilterRowEditorVisible { get; set; } = true;
    [Parameter] public bool? AllowGroup { get; set; }
    [Parameter] public GridFilterRowOperatorType? FilterRowOperatorType { get; set; }
    [Parameter] public RenderFragment<GridDataColumnFilterMenuTemplateContext>? FilterMenuTemplate { get; set; }
    [Parameter] public RenderFragment<GridDataColumnFilterRowCellTemplateContext>? FilterRowCellTemplate { get; set; }
    [Parameter] public GridTextAlignment? TextAlignment { get; set; }
    [Parameter] public bool? AllowFilter { get; set; }

    internal bool Filterable => AllowFilter != false;
    private string? _state;

    protected override void OnInitialized() => Grid.AddColumn(this);

    protected override void OnParametersSet()
    {
        var state = $"{FieldName}|{Caption}|{Width}|{SortIndex}|{SortOrder}|{Visible}|{AllowFilter}";
        // Only these seven parameters are compared, so changing any other one, such as
        // DisplayFormat or TextAlignment, never calls Grid.ColumnChanged in this stub, whereas
        // DevExpress applies every parameter change.
        if (_state is not null && state != _state) Grid.ColumnChanged();
        _state = state;
    }

    public void Dispose() => Grid.RemoveColumn(this);
}

public class DxGridSelectionColumn : ComponentBase, IDisposable
{
    [CascadingParameter] internal DxGrid Grid { get; set; } = null!;
    [Parameter] public string? Width { get; set; }
    [Parameter] public bool AllowSelectAll { get; set; } = true;
    [Parameter] public RenderFragment<GridSelectionColumnCellDisplayTemplateContext>? CellDisplayTemplate { get; set; }

    protected override void OnInitialized() => Grid.AddColumn(this);

    public void Dispose() => Grid.RemoveColumn(this);
}
