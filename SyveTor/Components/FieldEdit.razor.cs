/*
 * Picks an editor for one field by Field.Type, keeps its value as a string in Value, and raises
 * ValueChanged when the user edits it. Checkbox fields use a combo box over three fixed choices,
 * text fields a text box, and dropdown fields a combo box over options parsed from Field.Values.
 * These three pass the parent's ValueChanged straight through. Number fields go through an int
 * copy in _valueInt, which OnParametersSet fills from Value and EventCalled turns back into a
 * string. Any other type renders a "not implemented" message.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.TransferObjects;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SyveTor.Components;

public partial class FieldEdit : ComponentBase
{
    /// <summary>
    /// Integer view of Value, used only by the number editor and refreshed on every parameter set.
    /// </summary>
    private int _valueInt;


    [Parameter] public string Value { get; set; } = "";
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public EditFieldDto Field { get; set; } = null!;
    [Parameter] public bool Enabled { get; set; }


    /// <summary>
    /// The third choice stores null, so a checkbox field can stay unanswered instead of being
    /// forced to true or false.
    /// </summary>
    private readonly BoolValue[] _booleanValues = { new ("Ja", "true"), new ("Nein", "false"), new ("?", null) };
    private BoolValue[] BooleanValues => _booleanValues;

    /// <summary>
    /// Options for the dropdown editor, replaced from Field.Values in OnParametersSet.
    /// </summary>
    private string[] _values = { "" };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Field.Type == FieldType.Checkbox)
        {
            builder.OpenComponent<DxComboBox<BoolValue, string>>(0);
            builder.AddComponentParameter(1, "Value", Value);
            builder.AddComponentParameter(2, "Enabled", Enabled);
            // Wraps the parent's callback, so the selected BoolValue's Value string goes straight
            // back to the parent.
            builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, ValueChanged));
            builder.AddComponentParameter(4, "TextFieldName", "Name");
            builder.AddComponentParameter(5, "ValueFieldName", "Value");
            builder.AddComponentParameter(6, "ValueExpression", (Expression<Func<string>>)(() => Value));
            builder.AddComponentParameter(7, "Data", BooleanValues);
            builder.CloseComponent();
            return;
        }

        if (Field.Type == FieldType.Number)
        {
            builder.OpenComponent<DxSpinEdit<int>>(8);
            builder.AddComponentParameter(9, "Value", _valueInt);
            builder.AddComponentParameter(10, "Enabled", Enabled);
            builder.AddComponentParameter(11, "ValueExpression", (Expression<Func<int>>)(() => _valueInt));
            // Routed through EventCalled rather than ValueChanged because the spin editor reports
            // an int that must become a string first.
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<int>(this, EventCalled));
            builder.CloseComponent();
            return;
        }

        if (Field.Type == FieldType.Text)
        {
            builder.OpenComponent<DxTextBox>(13);
            builder.AddComponentParameter(14, "Text", Value);
            builder.AddComponentParameter(15, "Enabled", Enabled);
            builder.AddComponentParameter(16, "TextChanged", EventCallback.Factory.Create<string>(this, ValueChanged));
            builder.AddComponentParameter(17, "TextExpression", (Expression<Func<string>>)(() => Value));
            builder.CloseComponent();
            return;
        }

        if (Field.Type == FieldType.Dropdown)
        {
            builder.OpenComponent<DxComboBox<string, string>>(18);
            builder.AddComponentParameter(19, "Value", Value);
            builder.AddComponentParameter(20, "Enabled", Enabled);
            builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, ValueChanged));
            builder.AddComponentParameter(22, "ValueExpression", (Expression<Func<string>>)(() => Value));
            // The same array that OnParametersSet rebuilds, so the option list follows changes to
            // Field.Values.
            builder.AddComponentParameter(23, "Data", _values);
            builder.CloseComponent();
            return;
        }

        // Fallback for any FieldType not handled above; the type name appears in the message.
        builder.OpenElement(24, "span");
        builder.AddContent(25, "Fieldtype '");
        builder.AddContent(26, Field.Type);
        builder.AddContent(27, "' not implemented.");
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Text that cannot be parsed falls back to 0. For example, Value "42" gives 42, while ""
        // or "abc" gives 0.
        if (Field.Type == FieldType.Number) _valueInt = int.TryParse(Value, out _valueInt) ? _valueInt : 0;
        // Empty segments are dropped, so "Red;;Blue;" yields the two options Red and Blue.
        if (Field.Type == FieldType.Dropdown) _values = Field.Values.Split(";", StringSplitOptions.RemoveEmptyEntries);
    }

    private async Task EventCalled(int newValue)
    {
        // The local copy is updated before notifying, so it already holds the new text when the
        // parent's own value comes back.
        Value = newValue.ToString();
        await ValueChanged.InvokeAsync(Value);
    }
}

public record BoolValue(string Name, string? Value);
