/*
 * Shows a read-only text box holding Value, with a search button inside it that raises Click for
 * the parent to handle. Enabled defaults to true and is applied to both the box and the button, so
 * they are switched on and off together. The user cannot type here, so the displayed text changes
 * only when the parent supplies a new Value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Linq.Expressions;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components.Web;

namespace SyveTor.Components;

public partial class PersonSelector : ComponentBase
{
    [Parameter] public string Value { get; set; } = "";
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public EventCallback Click { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxTextBox>(0);
        builder.AddComponentParameter(1, "ReadOnly", true);
        builder.AddComponentParameter(2, "Enabled", Enabled);
        builder.AddComponentParameter(3, "Text", Value);
        // Only updates the local Value; no callback tells the parent about the change.
        builder.AddComponentParameter(4, "TextChanged", EventCallback.Factory.Create<string>(this, value => { Value = value; }));
        builder.AddComponentParameter(5, "TextExpression", (Expression<Func<string>>)(() => Value));
        // The button list is built as a render fragment and handed to the text box, which renders
        // it inside its own frame.
        builder.AddAttribute(6, "Buttons", (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<DxEditorButton>(7);
            buttons.AddComponentParameter(8, "IconCssClass", "fas fa-search");
            buttons.AddComponentParameter(9, "Tooltip", "Ansprechpartner suchen");
            // Forwards the button click to the parent's Click callback.
            buttons.AddComponentParameter(10, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Click));
            buttons.AddComponentParameter(11, "Enabled", Enabled);
            buttons.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
