/*
 * Date filter choices with German display names. Day has the value 0 and is therefore the default.
 */
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities;

[PublicAPI]
public enum DateFilterMode
{
    [Display(Name = "Tag")]
    Day,

    [Display(Name = "Woche")]
    Week,

    [Display(Name = "Zeitraum")]
    TimeSpan,

    [Display(Name = "Alle")]
    All
}
