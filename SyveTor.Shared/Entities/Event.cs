/*
 * Models a scheduled event with a trimmed description and comment, a status, a required contact
 * person, attendee type and location, start and end times, its attendees and accesses, external
 * calendar fields, invitation switches, a welcome-screen flag and ten free fields. The start and
 * end times default to fixed hours of the day the event is created.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SyveTor.Shared.Attributes;
using SyveTor.Shared.Enums;

namespace SyveTor.Shared.Entities;

public class Event : Entity, IAuditable, IFreeField
{
    private string _description;
    private string _comment;


    [Required]
    [MaxLength(50)]
    public string Description
    {
        get => _description;
        // Trimming happens on assignment, so the 50-character limit is checked against the trimmed
        // text. A null value stays null instead of throwing.
        set => _description = value?.Trim()!;
    }

    [MaxLength(512)]
    public string? Comment
    {
        get => _comment;
        set => _comment = value?.Trim()!;
    }

    /// <summary>
    /// DefaultValue does not assign the property, so a new Event starts with default(EventStatus)
    /// until code sets Status.
    /// </summary>
    [Required]
    [DefaultValue(EventStatus.Created)]
    [IgnoreChangeLog]
    public EventStatus Status { get; set; }

    [ForeignKey(nameof(ContactPersonId))]
    public Person? ContactPerson { get; set; }

    [Required]
    public int ContactPersonId { get; set; }

    [ForeignKey(nameof(AttendeeTypeId))]
    public AttendeeType AttendeeType { get; set; }

    [Required]
    public int AttendeeTypeId { get; set; }

    /// <summary>
    /// NotMapped leaves Location out of the EF Core model, so only LocationId is persisted.
    /// </summary>
    [NotMapped]
    [ForeignKey(nameof(LocationId))]
    public Location? Location { get; set; }

    [Required]
    public int LocationId { get; set; }

    [Required]
    public DateTime StartDate { get; set; } = DateTime.Today.AddHours(8);

    [Required]
    public DateTime EndDate { get; set; } = DateTime.Today.AddHours(17);

    public List<Attendee> Attendees { get; set; } = new();

    public List<Access> Accesses { get; set; } = new();

    [MaxLength(256)]
    public string? ExtUid { get; set; }

    public int IcsSequence { get; set; }

    public EventSource Source { get; set; }

    public DateTime? IcsModDate { get; set; }

    public bool SendInvitationsToAttendees { get; set; }

    public bool SendInvitationToContactPerson { get; set; }

    [Required]
    [DefaultValue(true)]
    public bool ShowOnWelcomeScreen { get; set; } = true;

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField1 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField2 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField3 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField4 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField5 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField6 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField7 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField8 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField9 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField10 { get; set; }
}
