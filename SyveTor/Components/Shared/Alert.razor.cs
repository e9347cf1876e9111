/*
 * Renders a Bootstrap-style alert div that wraps the caller's child content, with a colour class
 * taken from Level and any extra CssClass appended.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyveTor.Components.Shared;

public class Alert : ComponentBase
{
    [Parameter]
    public AlertLevel Level { get; set; } = AlertLevel.Info;

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? CssClass { get; set; }

    /// <summary>
    /// The enum name is lower-cased, so Level = Danger gives "alert-danger".
    /// </summary>
    private string AlertClass => $"alert-{Level.ToString().ToLower()}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A null CssClass leaves only a trailing space in the class list.
        builder.AddAttribute(1, "class", "alert " + AlertClass + " shadow-sm " + CssClass);
        builder.AddAttribute(2, "role", "alert");
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }

    public enum AlertLevel
    {
        Primary,
        Secondary,
        Success,
        Info,
        Warning,
        Danger,
        Light,
        Dark
    }
}
