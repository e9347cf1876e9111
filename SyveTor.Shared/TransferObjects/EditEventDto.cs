/*
 * Carries an event between the entity and its edit form, copying the fields one by one in both
 * directions. Validation limits Description to 50 characters and Comment to 512, filling the
 * display name and the limit into the messages. Reading from an Event shares the entity's contact
 * person and attendee instances. Writing back merges the Attendees and Accesses lists by Id
 * instead of replacing them, so the instances the event already holds are kept.
 */
using System.ComponentModel.DataAnnotations;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Enums;

namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// Edit form of an event with its attendees, accesses and free fields. Attendees stay entities;
/// AttendeesToRemove holds those marked for removal until the save.
/// </summary>
public class EditEventDto : BaseDto, IFreeField
{
    /// <summary>
    /// An empty Description fails Required, and the empty string is the starting value.
    /// </summary>
    [Display(Name = "Beschreibung")]
    [Required(ErrorMessage = "Die Beschreibung darf nicht leer sein.")]
    [StringLength(50, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    public string Description { get; set; } = "";

    [Display(Name = "Kommentar")]
    [StringLength(512, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    public string? Comment { get; set; }

    public EventStatus Status { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int LocationId { get; set; }
    public int AttendeeTypeId { get; set; }
    public int ContactPersonId { get; set; }
    public Person? ContactPerson { get; set; }
    public List<Attendee> Attendees { get; set; } = [];
    /// <summary>
    /// Neither CopyTo method fills or reads this list.
    /// </summary>
    public List<Attendee> AttendeesToRemove { get; set; } = [];
    public List<SelectAccessDto> Accesses { get; set; } = [];
    public string? ExtUid { get; set; }
    public int IcsSequence { get; set; }
    public DateTime? IcsModDate { get; set; }
    public EventSource Source { get; set; }
    public bool SendInvitationsToAttendees { get; set; }
    public bool SendInvitationToContactPerson { get; set; }
    /// <summary>
    /// True for a new form; the first CopyTo overwrites it with the event's value.
    /// </summary>
    public bool ShowOnWelcomeScreen { get; set; } = true;

    /// <summary>
    /// Each free field is capped at IFreeField.MAX_FIELD_SIZE characters.
    /// </summary>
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

    public EditEventDto() { }
    /// <summary>
    /// Filled through the first CopyTo, so the form starts with the event's loaded navigations.
    /// </summary>
    public EditEventDto(Event value) => CopyTo(value, this);

    /// <summary>
    /// Takes the loaded ContactPerson, Attendees and Accesses navigations; the attendee list is a
    /// new list holding the entity's attendee instances.
    /// </summary>
    public static void CopyTo(Event source, EditEventDto target)
    {
        target.Id = source.Id;
        target.Description = source.Description;
        target.Comment = source.Comment;
        target.Status = source.Status;
        target.StartDate = source.StartDate;
        target.EndDate = source.EndDate;
        target.LocationId = source.LocationId;
        target.AttendeeTypeId = source.AttendeeTypeId;
        target.ContactPersonId = source.ContactPersonId;
        target.ContactPerson = source.ContactPerson;
        // These are the same attendee objects, so editing one in the form changes the entity's
        // attendee. Adding to or removing from this list leaves the event's list alone.
        target.Attendees = [.. source.Attendees];
        // Each access is wrapped in a new SelectAccessDto, unlike the attendees.
        target.Accesses = source.Accesses.Select(p => new SelectAccessDto(p)).ToList();
        target.ExtUid = source.ExtUid;
        target.IcsSequence = source.IcsSequence;
        target.IcsModDate = source.IcsModDate;
        target.Source = source.Source;
        target.SendInvitationsToAttendees = source.SendInvitationsToAttendees;
        target.SendInvitationToContactPerson = source.SendInvitationToContactPerson;
        target.ShowOnWelcomeScreen = source.ShowOnWelcomeScreen;
        target.FreeField1 = source.FreeField1;
        target.FreeField2 = source.FreeField2;
        target.FreeField3 = source.FreeField3;
        target.FreeField4 = source.FreeField4;
        target.FreeField5 = source.FreeField5;
        target.FreeField6 = source.FreeField6;
        target.FreeField7 = source.FreeField7;
        target.FreeField8 = source.FreeField8;
        target.FreeField9 = source.FreeField9;
        target.FreeField10 = source.FreeField10;
    }

    /// <summary>
    /// Only ContactPersonId is written, not the ContactPerson object. Attendees and accesses are
    /// matched by Id: the event's own instances stay, missing ones are removed, new attendees (Id 0
    /// or unknown) are added as they are and new accesses as references holding only the Id.
    /// </summary>
    public static void CopyTo(EditEventDto source, Event target)
    {
        target.Id = source.Id;
        target.Description = source.Description;
        target.Comment = source.Comment;
        target.Status = source.Status;
        target.StartDate = source.StartDate;
        target.EndDate = source.EndDate;
        target.LocationId = source.LocationId;
        target.AttendeeTypeId = source.AttendeeTypeId;
        target.ContactPersonId = source.ContactPersonId;
        // ExtUid, IcsSequence and IcsModDate pass through unchanged in both directions, so an edit
        // keeps them.
        target.ExtUid = source.ExtUid;
        target.IcsSequence = source.IcsSequence;
        target.IcsModDate = source.IcsModDate;
        target.Source = source.Source;
        target.SendInvitationsToAttendees = source.SendInvitationsToAttendees;
        target.SendInvitationToContactPerson = source.SendInvitationToContactPerson;
        target.ShowOnWelcomeScreen = source.ShowOnWelcomeScreen;
        target.FreeField1 = source.FreeField1;
        target.FreeField2 = source.FreeField2;
        target.FreeField3 = source.FreeField3;
        target.FreeField4 = source.FreeField4;
        target.FreeField5 = source.FreeField5;
        target.FreeField6 = source.FreeField6;
        target.FreeField7 = source.FreeField7;
        target.FreeField8 = source.FreeField8;
        target.FreeField9 = source.FreeField9;
        target.FreeField10 = source.FreeField10;

        // Example: the target has Ids {1, 2} and the form has {2, 3, 0}. Id 1 is removed, 2 keeps
        // the event's instance, and 3 and the Id 0 attendee are added.
        target.Attendees.RemoveAll(t => source.Attendees.All(s => s.Id != t.Id));
        // ToList runs the filter before AddRange starts, because the filter reads
        // target.Attendees, the list being added to.
        target.Attendees.AddRange(source.Attendees.Where(s => s.Id == 0 || target.Attendees.All(t => t.Id != s.Id)).ToList());
        // Accesses have no Id 0 case: a form access is added only when its Id is not already on
        // the event.
        target.Accesses.RemoveAll(t => source.Accesses.All(s => s.Id != t.Id));
        target.Accesses.AddRange(source.Accesses.Where(s => target.Accesses.All(t => t.Id != s.Id))
            .Select(s => new Access { Id = s.Id }).ToList());
    }
}
