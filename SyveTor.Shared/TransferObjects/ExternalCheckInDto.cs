/*
 * External check-in request using the extended direction type; the badge ref is required and
 * starts as an empty string, alongside a location id.
 */
using SyveTor.Shared.Entities;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.TransferObjects;

public class ExternalCheckInDto
{
    [Required]
    [Display(Name = "Richtung")]
    [Description("The direction of the control event.")]
    public DirectionExtended DirectionEx { get; set; }

    [Required]
    [Display(Name = "Ext. Personen Ref.")]
    public string ExternalBadgeRef { get; set; } = string.Empty;

    [Required]
    public int LocationId { get; set; }
}
