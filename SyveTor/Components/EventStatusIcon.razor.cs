/*
 * Turns an event status into a display name, an optional description and an icon class string each
 * time parameters are set, for the component's markup to render. The name is always filled from
 * the status, while the description is filled only when ShowDescription is true.
 */
using Microsoft.AspNetCore.Components;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;

namespace SyveTor.Components
{
    public partial class EventStatusIcon : ComponentBase
    {
        [Parameter] public EventStatus State { get; set; }
        [Parameter] public bool ShowDescription { get; set; }

        private string _stateName = "";
        private string _stateDesc = "";
        private string _cssClass = "";

        protected override void OnParametersSet()
        {
            _stateName = State.GetDisplayName();
            // The description comes from the status member's DescriptionAttribute, and it is empty
            // when ShowDescription is false or the attribute is missing.
            _stateDesc = ShowDescription ? EnumHelper.GetAttribute<System.ComponentModel.DescriptionAttribute>(State)?.Description ?? "" : "";

            _cssClass = State switch
            {
                EventStatus.Created => "fas fa-calendar",
                EventStatus.Cancelled => "fas fa-calendar-times",
                EventStatus.Completed => "fas fa-calendar-check",
                _ => "fa-regular fa-calendar"
            };

            // The colour class is appended with a leading space: Cancelled gives "fas
            // fa-calendar-times text-danger", while Created adds nothing.
            _cssClass += State switch
            {
                EventStatus.Cancelled => " text-danger",
                EventStatus.Completed => " text-success",
                _ => ""
            };
        }
    }
}
