/*
 * Booking reported by an external system: direction, sender, creation time, location, optional
 * comment and a not-allowed flag.
 */
using SyveTor.Shared.Entities;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.TransferObjects;

public class ExternalBookingDto
{
    [Required]
    [Display(Name = "Richtung")]
    [Description("The direction of the control event.")]
    public Direction Direction { get; set; }

    /// <summary>
    /// Both external refs are nullable and neither is required, so a booking may carry either, both
    /// or none.
    /// </summary>
    [Display(Name = "Ext. Personen Ref.")]
    public string? ExternalPersonRef { get; set; }
    public string? ExternalBadgeRef { get; set; }

    [Required]
    public string Sender { get; set; } = string.Empty;

    [Required]
    [Display(Name = "Anlage")]
    public DateTime CreateDate { get; set; }

    [Display(Name = "Kommentar")]
    public string? Comment { get; set; }

    [Display(Name = "Erlaubt")]
    [DefaultValue(false)]
    public bool NotAllowed { get; set; }

    [Required]
    public int LocationId { get; set; }
}
