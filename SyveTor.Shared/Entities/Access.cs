/*
 * Describes an access point that belongs to one location. It has a display name, a reference
 * number and an optional flag for an external access system, plus lists of the events and attendee
 * types linked to it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyveTor.Shared.Entities;

public class Access : Entity
{
    [Required]
    [StringLength(50, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    [Description("Der Name eines Zutritt.")]
    public string? Name { get; set; }

    [Display(Name = "Referenznummer")]
    [Required]
    [StringLength(32, ErrorMessage = "{0} muss zwischen {2} und {1} Zeichen lang sein.", MinimumLength = 2)]
    public string? RefNo { get; set; }

    [Display(Name = "Kennzeichen")]
    [Description("Kennzeichen für das externe Zutritt-System.")]
    [MaxLength(20, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    public string? Flag { get; set; }

    [Display(Name = "Standort")]
    [NotMapped]
    [ForeignKey("LocationId")]
    public Location? Location { get; set; }

    /// <summary>
    /// Nullable so that an unset value is null, which [Required] then rejects during validation.
    /// </summary>
    [Required]
    public int? LocationId { get; set; }

    public List<Event> Events { get; set; } = [];

    public List<AttendeeType> AttendeeTypes { get; set; } = [];


    public override string ToString()
    {
        // Falls back from Name to RefNo and then to an empty string, so the result is never null.
        return Name ?? RefNo ?? "";
    }
}
