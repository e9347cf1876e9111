/*
 * A three-way answer in which the default value 0 is Yes, not Undefined.
 */
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.Enums
{
    public enum Answer
    {
        [Display(Name = "Ja")]
        Yes,

        [Display(Name = "Nein")]
        No,

        [Display(Name = "Undefiniert")]
        Undefined
    }
}
