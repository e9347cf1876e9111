/*
 * Lets a string-typed value be edited with the DevExpress integer spin editor. On each parameter
 * update the string is parsed into a private int shown by the editor. When the editor changes, the
 * int is turned back into a string and passed to ValueChanged, so a parent can bind a string with
 * two-way binding.
 */
using System;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SyveTor.Components;

public class SpinEdit : ComponentBase
{
    private int _intValue;

    [Parameter] public string Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    protected override void OnParametersSet()
    {
        // A null, empty or non-numeric string, such as "abc", gives 0; "12" gives 12.
        bool success = int.TryParse(Value, out int result);
        _intValue = success ? result : 0;
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<DxSpinEdit<int>>(0);
        __builder.AddComponentParameter(1, "Value", _intValue);
        // Points the editor's binding expression at the int field rather than the string
        // parameter.
        __builder.AddComponentParameter(2, "ValueExpression", (Expression<Func<int>>)(() => _intValue));
        __builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<int>(this, EventCalled));
        __builder.CloseComponent();
    }

    private async Task EventCalled(int newValue)
    {
        // Value is updated locally first so the same string is sent to the parent; for example 7
        // becomes "7".
        Value = newValue.ToString();
        await ValueChanged.InvokeAsync(Value);
    }
}
