/*
 * Turns the attendee's attendance state into a Font Awesome icon class plus a colour class, so
 * each known state shows its own icon.
 */
using Microsoft.AspNetCore.Components;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;

namespace SyveTor.Components
{
    public partial class AttendeeStatusIcon : ComponentBase
    {
        /// <summary>
        /// Set by the parent component; it is the only input to the icon choice.
        /// </summary>
        [Parameter] public AttendanceState State { get; set; }

        /// <summary>
        /// Computed on each call, so the classes follow State whenever the parent changes it.
        /// </summary>
        private string GetIconCssClass()
        {
            // Missing and any unlisted state share the same red question icon, so unknown values
            // still render.
            return State switch
            {
                AttendanceState.Expected => "fas fa-stopwatch text-info",
                AttendanceState.Registered => "fas fa-registered text-info",
                AttendanceState.Present => "fas fa-door-open text-success",
                AttendanceState.CheckedOut => "fas fa-door-closed text-warning",
                AttendanceState.Absent => "fas fa-question text-danger",
                _ => "fas fa-question text-danger",
            };
        }
    }
}
