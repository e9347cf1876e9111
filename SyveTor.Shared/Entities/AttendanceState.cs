/*
 * Attendance states with German display names. Expected has the value 0, so it is the default.
 */
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities;

[PublicAPI]
public enum AttendanceState
{
    [Display(Name = "Erwartet")]
    Expected,

    [Display(Name = "Registriert")]
    Registered,

    [Display(Name = "Anwesend")]
    Present,

    [Display(Name = "Abwesend")]
    Absent,

    [Display(Name = "Abgemeldet")]
    CheckedOut
}
