/*
 * Holds one participant of an event: the required Event link, an optional Person and Badge, and
 * name and company fields stored on the attendee itself. It also carries the status, the printing
 * state, booking and update timestamps, a demo flag, an invitation date and a required attendee
 * type.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SyveTor.Shared.Attributes;

namespace SyveTor.Shared.Entities;

public class Attendee : Entity, IAuditable
{
    [Description("The person data of this member. If the meber is not personalized this is empty.")]
    [ForeignKey(nameof(PersonId))]
    public Person? Person { get; set; }

    public int? PersonId { get; set; }

    [Display(Name = "Ausweis")]
    public Badge? Badge { get; set; }

    [Display(Name = "Besuchsvorgang")]
    [ForeignKey(nameof(EventId))]
    [Description("The event the attendee is part of.")]
    public Event Event { get; set; }

    public int EventId { get; set; }

    [Display(Name = "Letzte Buchung")]
    [IgnoreChangeLog]
    public DateTime? LastBooking { get; set; }

    [IgnoreChangeLog]
    public DateTime? RecentUpdate { get; set; }

    public bool IsDemo { get; set; }

    /// <summary>
    /// DefaultValue only describes a default and does not assign the property, so a new Attendee
    /// starts with the enum's zero value until code sets Status.
    /// </summary>
    [Required]
    [Display(Name = "Status")]
    [DefaultValue(AttendanceState.Expected)]
    [IgnoreChangeLog]
    public AttendanceState Status { get; set; }

    [Display(Name = "Vorname")]
    [MaxLength(100)]
    public string? FirstName { get; set; }

    [Display(Name = "Nachname")]
    [MaxLength(100)]
    public string LastName { get; set; }

    [Display(Name = "Firma")]
    [MaxLength(256)]
    public string? CompanyName { get; set; }

    [Required]
    [DefaultValue(false)]
    [Display(Name = "Gedruckt")]
    [IgnoreChangeLog]
    public bool IsPrinted { get; set; }

    [Required]
    [ForeignKey(nameof(AttendeeTypeId))]
    public AttendeeType AttendeeType { get; set; } = default!;

    public int AttendeeTypeId { get; set; }

    /// <summary>
    /// This value is not stored. It joins the two names with a space, and a null FirstName turns
    /// into an empty string, so FirstName null with LastName "Doe" gives " Doe" with a leading
    /// space.
    /// </summary>
    [NotMapped]
    public string FullName => FirstName + " " + LastName;

    public DateTime? InvitationDate { get; set; }

}
