/*
 * Holds one field definition for a form layout and supplies the list of field types to choose
 * from.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using SyveTor.Shared.Enums;
using SyveTor.Shared.Entities;

namespace SyveTor.Components;

public partial class FormLayout_FieldDefinition<TModel> : ComponentBase where TModel : FieldDefinition
{
    private IList<EnumWrapper<FieldType>> DataTypeValues { get; } = EnumWrapper<FieldType>.GetValues(false);

    [Parameter]
    public TModel Field { get; set; }

    /// <summary>
    /// Only the Checkbox type counts as internal. Field must be set before this is read.
    /// </summary>
    private bool IsInternalField => Field.Type == FieldType.Checkbox;
}
