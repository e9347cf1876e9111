/*
 * Renders a toggle button and a menu whose visibility is held in the private _show flag. Clicking
 * the button flips the flag, losing focus clears it, and HandleSelect clears it before passing the
 * chosen item to OnSelected. The menu body is wrapped in a CascadingValue named "Dropdown" that
 * carries this instance, which is how DropdownListItem children reach HandleSelect. Button styling
 * is rebuilt from IsModified each time parameters are set.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SyveTor.Components;
public partial class Dropdown<TItem> : ComponentBase
{
    [Parameter] public RenderFragment? Text { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public EventCallback<TItem> OnSelected { get; set; }

    [Parameter] public bool IsModified { get; set; }

    private string _btnCssClass = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dropdown");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", _btnCssClass);
        builder.AddAttribute(4, "data-toggle", "dropdown");
        builder.AddAttribute(5, "type", "button");
        // This handler only flips the flag. Because the callback is created against this
        // component, the component re-renders afterwards and the menu appears or disappears.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => { _show = !_show; }));
        // Closes the menu when focus leaves the button. List items react on mousedown, which the
        // browser fires before this blur, so a click on an item is handled before the menu goes
        // away.
        builder.AddAttribute(7, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, BlurEvent));
        builder.AddContent(8, Text);
        builder.CloseElement();

        builder.AddMarkupContent(9, "\r\n    ");

        builder.OpenComponent<CascadingValue<Dropdown<TItem>>>(10);
        // This name must match the CascadingParameter name in DropdownListItem, and the item's
        // TItem must equal this one's for the value to reach it.
        builder.AddComponentParameter(11, "Name", "Dropdown");
        builder.AddComponentParameter(12, "Value", this);
        builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(14, "div");
            content.AddAttribute(15, "class", "dropdown-menu " + (_show ? "show" : ""));
            content.AddContent(16, ChildContent);
            content.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // For example, IsModified true gives "btn btn-sm dropdown-toggle btn-primary", and false
        // gives the outline variant.
        _btnCssClass = "btn btn-sm dropdown-toggle " + (IsModified ? "btn-primary" : "btn-outline-primary");
    }

    private bool _show = false;
    private void BlurEvent()
    {
        _show = false;
        InvokeAsync(StateHasChanged);
    }

    public async Task HandleSelect(TItem item, object renderFragment)
    {
        // Hides the menu and re-renders before awaiting the consumer, so the menu closes even
        // while OnSelected is still running.
        _show = false;
        StateHasChanged();
        await OnSelected.InvokeAsync(item);
    }
}
