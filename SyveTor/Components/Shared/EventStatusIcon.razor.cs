/*
 * Renders an event status as an icon span whose tooltip is the status display name, optionally
 * followed by its description text. OnParametersSet derives all three strings whenever parameters
 * arrive, and BuildRenderTree only reads those cached fields.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Shared.Helpers;

// ReSharper disable InconsistentNaming

namespace SyveTor.Components.Shared
{
    public class EventStatusIcon : ComponentBase
    {
        [Parameter]
        public SyveTor.Shared.Entities.EventStatus State { get; set; }

        [Parameter]
        public bool ShowDescription { get; set; }

        private string _stateName = "";
        private string _stateDesc = "";
        private string _cssClass = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", _cssClass);
            builder.AddAttribute(2, "title", _stateName);
            builder.CloseElement();
            builder.AddContent(3, _stateDesc);
        }

        protected override void OnParametersSet()
        {
            _stateName = State.GetDisplayName();
            // Empty when ShowDescription is false, so the text node after the icon renders
            // nothing.
            _stateDesc = ShowDescription ? State.GetDiscription() : "";

            // Any status other than the three listed falls back to the outline calendar icon.
            _cssClass = State switch
            {
                SyveTor.Shared.Entities.EventStatus.Created => "fas fa-fw fa-calendar",
                SyveTor.Shared.Entities.EventStatus.Cancelled => "fas fa-fw fa-calendar-times",
                SyveTor.Shared.Entities.EventStatus.Completed => "fas fa-fw fa-calendar-check",
                _ => "fa-regular fa-fw fa-calendar"
            };

            // A colour class is appended to the icon classes, so Cancelled yields "fas fa-fw
            // fa-calendar-times text-danger", while Created and unlisted states get no colour.
            _cssClass += State switch
            {
                SyveTor.Shared.Entities.EventStatus.Cancelled => " text-danger",
                SyveTor.Shared.Entities.EventStatus.Completed => " text-success",
                _ => ""
            };
        }
    }
}
