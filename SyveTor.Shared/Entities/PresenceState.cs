using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities
{
    /// <summary>
    /// Defines scope of presence of a person on location.
    /// </summary>
    [PublicAPI]
    public enum PresenceState
    {
        /// <summary>
        /// Present is 0, so a default-initialised value means Present; Person sets Absent
        /// explicitly.
        /// </summary>
        [Display(Name = "Anwesend")]
        Present,

        [Display(Name = "Abwesend")]
        Absent
    }
}
