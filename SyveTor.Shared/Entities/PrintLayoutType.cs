/*
 * Layout kinds, with Badge as 0 and Report as 1. Badge is the default value.
 */
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities
{
    [PublicAPI]
    public enum PrintLayoutType
    {
        [Display(Name = "Ausweis")]
        Badge,

        [Display(Name = "Report")]
        Report
    }
}
