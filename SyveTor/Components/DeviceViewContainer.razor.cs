using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Components.Shared;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

/// <summary>
/// The outer ChildContent element is always rendered, so children only choose logo size and
/// centring.
/// </summary>
public class DeviceViewContainer : ComponentBase
{
    /* The basic componentbase that every device component will be based upon
     * Holds ChildContent and optionally a logo above the content */

    [Parameter]
    public RenderFragment ChildContent { get; set; }
    
    /// <summary>
    /// Shows the device logo above the content
    /// </summary>
    [Parameter]
    public bool ShowLogo { get; set; } = true;

    /// <summary>
    /// Sets the device main logo to the big size.
    /// </summary>
    [Parameter]
    public bool BigLogo { get; set; } = true;

    /// <summary>
    /// Will do vertical centering of the given content.
    /// Disable this when scrolling—with long content
    /// —does not properly work.
    /// </summary>
    [Parameter]
    public bool CenterContent { get; set; } = true;

    /// <summary>
    /// Filled in OnParametersSet so the logo width follows BigLogo whenever parameters change.
    /// </summary>
    private string _logoStyle = "";
    /// <summary>
    /// The absolute, viewport-high box lets flex align-content centre the children vertically, e.g.
    /// a short form sits mid-screen.
    /// </summary>
    private const string CONTAINER_STYLE= @"min-height: 100vh; position: absolute; top: 0; left: 0;";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (ShowLogo)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row m-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "text-center");
            builder.OpenComponent<Logo>(4);
            builder.AddComponentParameter(5, "Style", _logoStyle);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "d-flex flex-wrap w-100 justify-content-center align-content-center m-0 p-5");
        builder.AddAttribute(8, "style", CenterContent ? CONTAINER_STYLE : "");
        builder.AddContent(9, ChildContent);
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Big logos cap at 400px and small ones at 200px, e.g. the signature screen passes BigLogo
        // false and gets 200px.
        _logoStyle = "max-width: " + (BigLogo ? "400px" : "200px");
    }
}
