/*
 * Represents a badge that can be linked to a person or an attendee. It has its own number,
 * external references, reuse, active and blocked flags, a creation time and a required print
 * layout.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyveTor.Shared.Entities;

public class Badge : Entity
{
    [Display(Name = "Ext. Ausweis-Nr.")]
    [MaxLength(40)]
    public string? ExternalBadgeRef { get; set; }

    [Display(Name = "Ext. Personen-Nr.")]
    [MaxLength(40)]
    public string? ExternalPersonRef { get; set; }

    [Required]
    [Display(Name = "Ausweis-Nr.")]
    [MaxLength(40)]
    public string BadgeNumber { get; set; } = $"BDG:{Guid.NewGuid()}";

    [Required]
    [Display(Name = "Mehrfachnutzung")]
    [DefaultValue(false)]
    public bool IsReusable { get; set; }

    [Required]
    [Display(Name = "Aktiv")]
    [DefaultValue(false)]
    public bool IsActive { get; set; }

    [Required]
    [Display(Name = "Gesperrt")]
    [DefaultValue(false)]
    public bool IsBlocked { get; set; }

    [Display(Name = "Teilnehmer")]
    [ForeignKey(nameof(AttendeeId))]
    public Attendee? Attendee { get; set; }

    public int? AttendeeId { get; set; }

    [Display(Name = "Person")]
    [ForeignKey(nameof(PersonId))]
    public Person? Person { get; set; }

    public int? PersonId { get; set; }

    [NotMapped]
    public string PersonName => Person?.FullName ?? Attendee?.FullName ?? "";

    public DateTime CreatedAt { get; set; } = DateTime.Now;

    [Required]
    [Display(Name = "Druck-Layout")]
    [ForeignKey(nameof(PrintLayoutId))]
    public PrintLayout PrintLayout { get; set; } = default!;

    public int? PrintLayoutId { get; set; }
}
