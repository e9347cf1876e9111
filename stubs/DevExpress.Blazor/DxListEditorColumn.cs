// Stand-in for the DevExpress.Blazor list editor column (not served): names a field the combo box shows as the item text.
using Microsoft.AspNetCore.Components;

namespace DevExpress.Blazor;

internal interface IListEditor
{
    void Add(DxListEditorColumn column);
}

public class DxListEditorColumn : ComponentBase
{
    [CascadingParameter] private IListEditor? Editor { get; set; }
    [Parameter] public string FieldName { get; set; } = "";
    [Parameter] public string? Caption { get; set; }

    protected override void OnInitialized() => Editor?.Add(this);
}
