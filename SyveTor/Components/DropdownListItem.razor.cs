/*
 * Renders one menu entry that shows ChildContent applied to Item and, on mousedown, hands Item to
 * the Dropdown supplied by the cascading value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SyveTor.Components;

public partial class DropdownListItem<TItem> : ComponentBase
{
    /// <summary>
    /// Set only when this item sits inside a Dropdown&lt;TItem&gt; with the same TItem.
    /// </summary>
    [CascadingParameter(Name = "Dropdown")]
    public Dropdown<TItem> Dropdown { get; set; } = null!;

    [Parameter] public TItem? Item { get; set; }
    [Parameter] public RenderFragment<TItem>? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "class", "dropdown-item");
        builder.AddAttribute(2, "Item", Item);
        builder.AddAttribute(3, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, _ => Dropdown.HandleSelect(Item!, ChildContent!)));
        // The entry's markup comes only from calling ChildContent with Item.
        builder.AddContent(4, ChildContent!.Invoke(Item!));
        builder.CloseElement();
    }
}
