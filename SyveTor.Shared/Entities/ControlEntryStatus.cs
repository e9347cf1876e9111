/*
 * Outcome states of a control event, documented by Description attributes instead of display
 * names. The members take the values 0 to 3 in the order declared.
 */
using System.ComponentModel;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities
{
    /// <summary>
    /// Defines the control event states.
    /// </summary>
    [PublicAPI]
    public enum ControlEntryStatus
    {
        /// <summary>
        /// Pending is 0, so a status that was never set reads as Pending and counts as unresolved.
        /// </summary>
        [Description("The control event is pending and has to be resolved.")]
        Pending,

        [Description("The control event was validated, any rules & task have passed successfully.")]
        Validated,

        [Description("The control event has failed, at least on rule or task could not be passed successfully.")]
        Failed,

        [Description("The control event has risen an error while trying to validate a rule or task.")]
        Error
    }
}
