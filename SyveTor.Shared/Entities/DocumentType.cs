/*
 * Document kinds with German display names, numbered from 1. The value 0, which is also the
 * default, matches no member.
 */
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities
{
    [PublicAPI]
    public enum DocumentType
    {
        [Display(Name = "Sicherheitsbelehrung (Unterschrift)")]
        SignSafetyInstructions = 1,

        [Display(Name = "Sicherheitsbelehrung (Manuell)")]
        ManualSafetyInstructions,

        /// <summary>
        /// Marked obsolete, but it still holds the value 3.
        /// </summary>
        [Display(Name = "SARS-2-CoV Fragen")]
        [System.Obsolete]
        CovidCheck,

        [Display(Name = "Sicherheitsbelehrung (Video)")]
        VideoSafetyInstructions
    }
}
