using System;
using System.Linq.Expressions;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Shared.Entities;

namespace SyveTor.Components;

public class FormLayout_Location : ComponentBase
{
    /// <summary>
    /// The bound entity. Every getter and setter lambda below dereferences it when rendering or on
    /// edit, so it must be set before the component renders.
    /// </summary>
    [Parameter]
    public Location Location { get; set; }
    
    /// <summary>
    /// Passed to every editor and also hides all validation messages, so a read-only form shows
    /// values only.
    /// </summary>
    [Parameter]
    public bool ReadOnly { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxFormLayout>(0);
        // Each item is added inside its own region (see AddTextItem), so the sequence numbers used
        // inside an item restart at 0 without clashing with the outer numbers 2 to 14.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            AddTextItem(content, 2, "Name",
                () => Location.Name, value => Location.Name = value, () => Location.Name);
            content.AddMarkupContent(3, "\r\n\r\n    ");
            AddTextItem(content, 4, "Kürzel",
                () => Location.ShortName, value => Location.ShortName = value, () => Location.ShortName);
            content.AddMarkupContent(5, "\r\n\r\n    ");
            AddTextItem(content, 6, "Adresse",
                () => Location.Address, value => Location.Address = value, () => Location.Address);
            content.AddMarkupContent(7, "\r\n\r\n    ");
            // beginRow forces PLZ to start a new layout row instead of flowing on after Adresse.
            AddTextItem(content, 8, "PLZ",
                () => Location.ZipCode, value => Location.ZipCode = value, () => Location.ZipCode, beginRow: true);
            content.AddMarkupContent(9, "\r\n\r\n    ");
            AddTextItem(content, 10, "Ort",
                () => Location.City, value => Location.City = value, () => Location.City);
            content.AddMarkupContent(11, "\r\n\r\n    ");
            AddSelectorItem<CountrySelector>(content, 12, "Land",
                () => Location.CountryId, value => Location.CountryId = value, () => Location.CountryId);
            content.AddMarkupContent(13, "\r\n\r\n    ");
            AddSelectorItem<PrinterNullSelector>(content, 14, "Standard-Drucker",
                () => Location.DefaultPrinterId, value => Location.DefaultPrinterId = value, () => Location.DefaultPrinterId);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Opens a region at the given sequence, then a DxFormLayoutItem via OpenItem, sets its
    /// Template, and closes both in reverse order. Any nesting mismatch corrupts the render tree.
    /// </summary>
    private void AddTextItem(RenderTreeBuilder builder, int sequence, string caption,
        Func<string> getValue, Action<string> setValue, Expression<Func<string>> field, bool beginRow = false)
    {
        builder.OpenRegion(sequence);
        OpenItem(builder, caption, beginRow);
        // The template runs on each render, so getValue() reads the current property value, not
        // the value captured when the item was built.
        builder.AddAttribute(3, "Template", (RenderFragment<object>)(context => template =>
        {
            template.OpenComponent<DxTextBox>(0);
            template.AddComponentParameter(1, "ReadOnly", ReadOnly);
            template.AddComponentParameter(2, "Text", getValue());
            // Creating the callback with this as receiver makes this component re-render after
            // setValue writes the new text into Location.
            template.AddComponentParameter(3, "TextChanged", EventCallback.Factory.Create<string>(this, setValue));
            // Identifies the bound property to the editor, in the way an input component's
            // ValueExpression does, so its field state can be tied to the property.
            template.AddComponentParameter(4, "TextExpression", field);
            template.CloseComponent();
            if (!ReadOnly)
            {
                AddValidationMessage(template, 5, field);
            }
        }));
        // Closes the DxFormLayoutItem that OpenItem left open.
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// TSelector must declare ReadOnly, Value and ValueChanged parameters. Otherwise Blazor throws
    /// when setting them at render time.
    /// </summary>
    private void AddSelectorItem<TSelector>(RenderTreeBuilder builder, int sequence, string caption,
        Func<int?> getValue, Action<int?> setValue, Expression<Func<int?>> field) where TSelector : IComponent
    {
        builder.OpenRegion(sequence);
        OpenItem(builder, caption, false);
        builder.AddAttribute(3, "Template", (RenderFragment<object>)(context => template =>
        {
            template.OpenComponent<TSelector>(0);
            template.AddComponentParameter(1, "ReadOnly", ReadOnly);
            template.AddComponentParameter(2, "Value", getValue());
            // Unlike the text box, no expression parameter is passed to the selector. The field
            // expression is used only for the validation message.
            template.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<int?>(this, setValue));
            template.CloseComponent();
            if (!ReadOnly)
            {
                AddValidationMessage(template, 4, field);
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Leaves the item component open. The caller must add its Template attribute and then call
    /// CloseComponent.
    /// </summary>
    private static void OpenItem(RenderTreeBuilder builder, string caption, bool beginRow)
    {
        builder.OpenComponent<DxFormLayoutItem>(0);
        builder.AddComponentParameter(1, "Caption", caption);
        builder.AddComponentParameter(2, "ColSpanMd", 6);
        if (beginRow)
        {
            builder.AddComponentParameter(2, "BeginRow", true);
        }
    }

    /// <summary>
    /// Uses two sequence numbers, sequence and sequence + 1. Text items pass 5 and so use 5 and 6,
    /// and selector items pass 4 and so use 4 and 5.
    /// </summary>
    private static void AddValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
    {
        builder.OpenComponent<ValidationMessage<TValue>>(sequence);
        builder.AddComponentParameter(sequence + 1, "For", field);
        builder.CloseComponent();
    }
}
