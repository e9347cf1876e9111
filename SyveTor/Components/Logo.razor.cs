/*
 * Renders the logo image with a class chosen from LogoStyle, followed by any classes the caller
 * passes. The class is picked once at initialization, so later LogoStyle changes do not alter it.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyveTor.Components;

public class Logo : ComponentBase
{
    private string _cssClass = "logo";
    private string _scheme = "light";

    [Parameter]
    public string CssClass { get; set; }
    
    [Parameter]
    public string Style { get; set; }

    [Parameter]
    public LogoStyle LogoStyle { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // Unknown LogoStyle values throw. Example: White with CssClass "mb-2" gives the class
        // "logo-white mb-2".
        _cssClass = LogoStyle switch
        {
            LogoStyle.Automatic => "logo",
            LogoStyle.White => "logo-white",
            LogoStyle.Black => "logo-black",
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "img");
        builder.AddAttribute(1, "src", "img/logo_bl.svg");
        builder.AddAttribute(2, "alt", "logo");
        builder.AddAttribute(3, "style", Style);
        builder.AddAttribute(4, "class", _cssClass + " " + CssClass);
        builder.AddAttribute(5, "b-2ql9k39s22");
        builder.CloseElement();
    }
}
