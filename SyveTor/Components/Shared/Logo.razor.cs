/*
 * Renders the logo image with a colour-variant CSS class chosen from LogoStyle, plus any class and
 * inline style the caller supplies.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyveTor.Components.Shared;

public class Logo : ComponentBase
{
    private string _cssClass = "logo";
    private string _scheme = "light";

    [Parameter]
    public string CssClass { get; set; } = string.Empty;

    [Parameter]
    public string Style { get; set; } = string.Empty;

    [Parameter]
    public LogoStyle LogoStyle { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // This runs only at initialization, so a later change to LogoStyle does not change the
        // class; an undefined LogoStyle value throws.
        _cssClass = LogoStyle switch
        {
            LogoStyle.Automatic => "logo",
            LogoStyle.White => "logo-white",
            LogoStyle.Black => "logo-black",
            _ => throw new ArgumentOutOfRangeException(),
        };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "img");
        builder.AddAttribute(1, "src", "img/logo_bl.svg");
        builder.AddAttribute(2, "alt", "logo");
        builder.AddAttribute(3, "style", Style);
        // For example, LogoStyle.White with CssClass "me-2" gives the class "logo-white me-2".
        builder.AddAttribute(4, "class", _cssClass + " " + CssClass);
        builder.AddAttribute(5, "b-2ql9k39s22");
        builder.CloseElement();
    }
}
