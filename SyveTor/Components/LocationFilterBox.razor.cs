/*
 * Renders a card with a search text box bound two-way to the FilterText of the given
 * LocationFilter. When no filter is set, the card renders with an empty row.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Shared.Filter;
using System.Linq.Expressions;

namespace SyveTor.Components;
public class LocationFilterBox : ComponentBase
{
    [Parameter] public bool FilterTextEnabled { get; set; } = true;
    /// <summary>
    /// The text box writes into this object directly, and no callback tells the parent about the
    /// change.
    /// </summary>
    [Parameter]public LocationFilter? Filter { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card mb-2");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-body");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "row");

        if (Filter is not null)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-md-2");
            builder.AddMarkupContent(8, "<label class=\"col-form-label col-form-label-sm dxbs-fl-cpt\">Suche</label>");
            builder.OpenComponent<DxTextBox>(9);
            // When false the box still shows the current text but cannot be edited.
            builder.AddAttribute(10, "Enabled", FilterTextEnabled);
            builder.AddAttribute(11, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
            builder.AddAttribute(12, "Text", Filter.FilterText);
            builder.AddAttribute(13, "TextChanged", EventCallback.Factory.Create<string>(this, value => { Filter.FilterText = value; }));
            // Lets the text box identify the bound FilterText property for validation.
            builder.AddAttribute(14, "TextExpression", (Expression<Func<string>>)(() => Filter.FilterText));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
