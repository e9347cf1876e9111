/*
 * Object kinds with German display names, valued 0 to 4 in the order declared. Person is the
 * default value.
 */
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities
{
    [PublicAPI]
    public enum ObjectType
    {
        [Display(Name = "Person")]
        Person,

        [Display(Name = "Teilnehmer")]
        Attendee,

        [Display(Name = "Termin")]
        Event,

        [Display(Name = "Firma")]
        Company,

        [Display(Name = "Benutzer")]
        User
    }
}
