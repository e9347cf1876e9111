/*
 * Shows how many rows of the given grid are selected, with a link that clears the selection.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using DevExpress.Blazor;

namespace SyveTor.Components
{
    public partial class GridSelectionInfo : ComponentBase
    {
        [Parameter]
        public DxGrid Grid { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "m-1 small");
            __builder.AddAttribute(2, "style", "text-align: right");
            // A missing grid or selection list shows 0 instead of failing.
            __builder.AddContent(3, Grid?.SelectedDataItems?.Count ?? 0);
            __builder.AddMarkupContent(4, " Element(e) ausgewählt. ");
            __builder.OpenElement(5, "a");
            __builder.AddAttribute(6, "href", "");
            // Preventing the default keeps the empty href from navigating, so the click only runs
            // ClearSelection.
            __builder.AddEventPreventDefaultAttribute(7, "onclick", true);
            __builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Grid.ClearSelection()));
            __builder.AddMarkupContent(9, "Alle abwählen");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
