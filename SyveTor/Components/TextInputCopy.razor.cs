/*
 * Displays a string in a read-only input next to a button that writes text to the browser
 * clipboard through JS interop. By default the shown Value is copied, but a CopyValue that is not
 * blank is copied instead.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.JSInterop;

namespace SyveTor.Components;

public class TextInputCopy : ComponentBase
{
    #region Parameters
    [Parameter] public string Value { get; set; }
    /// <summary>
    /// Optional override for what gets copied. A null, empty or whitespace-only value falls back to
    /// Value, so Value "A1" with CopyValue " " copies "A1".
    /// </summary>
    [Parameter] public string CopyValue { get; set; }

    [Inject] private IJSRuntime Js { get; set; }
    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        #region <div>
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "input-group");
        {
            #region <input>
            __builder.OpenElement(2, "input");
            __builder.AddAttribute(3, "type", "text");
            __builder.AddAttribute(4, "class", "form-control form-control-sm");
            __builder.AddAttribute(5, "value", Value);
            __builder.AddAttribute(6, "readonly");
            __builder.CloseElement();
            #endregion
            __builder.AddMarkupContent(7, "\r\n    ");
            #region <button>
            __builder.OpenElement(8, "button");
            __builder.AddAttribute(9, "class", "btn btn-sm dx-btn btn-secondary");
            // The handler is wrapped in an EventCallback with this component as the receiver, so
            // the component re-renders after each click.
            __builder.AddAttribute(10, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(HandleClick)));
            __builder.AddAttribute(11, "title", "In die Zwischenablege kopieren");
            __builder.AddMarkupContent(12, "<span class=\"fas fa-clipboard\"></span>");
            __builder.CloseElement();
            #endregion
        }
        __builder.CloseElement();
        #endregion
    }

    private void HandleClick()
    {        
        // Calls the browser's Clipboard API, which browsers offer only in secure contexts.
        Js.InvokeVoidAsync("navigator.clipboard.writeText", string.IsNullOrWhiteSpace(CopyValue) ? Value : CopyValue);
    }
}
