/*
 * Shows an attendance state as a fixed-width Font Awesome icon whose tooltip is the state's
 * display name from EnumHelper, optionally followed by that name as visible text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;

namespace SyveTor.Components.Shared;

public class AttendeeStatusIcon : ComponentBase
{
    [Parameter]
    public AttendanceState State { get; set; }

    [Parameter]
    public bool ShowText { get; set; }

    /// <summary>
    /// Absent and any state not listed here share the red question-mark icon, so an unexpected
    /// value still renders a visible icon.
    /// </summary>
    private string GetIconCssClass() => State switch
    {
        AttendanceState.Registered => "fas fa-fw fa-stopwatch text-info",
        AttendanceState.Expected => "fas fa-fw fa-registered text-info",
        AttendanceState.Present => "fas fa-fw fa-door-open text-success",
        AttendanceState.CheckedOut => "fas fa-fw fa-door-closed text-warning",
        AttendanceState.Absent => "fas fa-fw fa-question text-danger",
        _ => "fas fa-fw fa-question text-danger",
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.OpenElement(1, "i");
        builder.AddAttribute(2, "class", GetIconCssClass());
        builder.AddAttribute(3, "style", "width:20px");
        builder.AddAttribute(4, "title", EnumHelper.GetDisplayName(State));
        builder.CloseElement();
        // The non-breaking space keeps a gap between icon and text that normal HTML whitespace
        // collapsing could otherwise remove.
        if (ShowText)
        {
            builder.OpenElement(5, "span");
            builder.AddContent(6, "\u00A0 ");
            builder.AddContent(7, EnumHelper.GetDisplayName(State));
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
