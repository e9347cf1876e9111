/*
 * Renders a Bootstrap card from up to three optional fragments: the header and footer sections
 * appear only when supplied, while the body div is always emitted.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyveTor.Components.Shared;

public class Card : ComponentBase
{
    [Parameter]
    public RenderFragment? Header { get; set; }

    [Parameter]
    public RenderFragment? Content { get; set; }

    [Parameter]
    public RenderFragment? Footer { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");
        // Each optional section keeps its own fixed sequence numbers, so the renderer can match
        // elements correctly when Header or Footer appears or disappears between renders.
        if (Header != null)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-header");
            builder.AddContent(4, Header);
            builder.CloseElement();
        }
        // The body is written even when Content is null, so an empty card still has a card-body
        // element.
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "card-body");
        builder.AddContent(7, Content);
        builder.CloseElement();
        if (Footer != null)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "card-footer");
            builder.AddContent(10, Footer);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
