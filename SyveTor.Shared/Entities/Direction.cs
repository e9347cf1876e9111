/*
 * Two direction enums whose first members match in name and order. Direction has only In and Out,
 * while DirectionExtended adds Toggle as a third member. In is 0 and Out is 1 in both enums.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.Entities
{
    /// <summary>
    /// Used in ControlEntry and indicates the direction of the control event.
    /// </summary>
    public enum Direction
    {
        [Description("The direction is inbound only.")]
        [Display(Name = "Eingang")]
        In,

        [Description("The direction is outbound only.")]
        [Display(Name = "Ausgang")]
        Out
    }

    /// <summary>
    /// Because the first two values match, a cast between the two enums keeps In and Out. Toggle,
    /// with the value 2, has no matching member in Direction.
    /// </summary>
    public enum DirectionExtended
    {
        [Description("The direction is inbound only.")]
        [Display(Name = "Eingang")]
        In,

        [Description("The direction is outbound only.")]
        [Display(Name = "Ausgang")]
        Out,

        [Description("The direction is toogle.")]
        [Display(Name = "Toogle")]
        Toggle
    }
}
