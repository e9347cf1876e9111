using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// Row and header model of an event, with the names of its type, location and contact person.
/// </summary>
public class EventListDto : BaseDto, IFreeFieldDto
{
    public string Description { get; set; } = "";
    public string? Comment { get; set; }
    public EventStatus Status { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int AttendeeTypeId { get; set; }
    public string AttendeeTypeName { get; set; } = "";
    public bool HasAccesses { get; set; }
    public int ContactPersonId { get; set; }
    public Person? ContactPerson { get; set; }
    public string? ContactPersonFirstName { get; set; }
    public string ContactPersonLastName { get; set; } = "";
    public int LocationId { get; set; }
    public string LocationName { get; set; } = "";
    public string? ExtUid { get; set; }
    public int IcsSequence { get; set; }

    public IDictionary<string, string> FreeFields { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Cancelled and completed events are read only.
    /// </summary>
    public bool IsEditable => Status is not (EventStatus.Cancelled or EventStatus.Completed);

    public EventListDto() { }
    public EventListDto(Event value) => CopyTo(value, this);

    /// <summary>
    /// Reads the ContactPerson, AttendeeType, Location and Accesses navigations; names of missing
    /// ones stay empty. HasAccesses also needs the accesses' AttendeeTypes.
    /// </summary>
    public static void CopyTo(Event source, EventListDto target)
    {
        target.Id = source.Id;
        target.Description = source.Description;
        target.Comment = source.Comment;
        target.Status = source.Status;
        target.StartDate = source.StartDate;
        target.EndDate = source.EndDate;
        target.AttendeeTypeId = source.AttendeeTypeId;
        target.AttendeeTypeName = source.AttendeeType?.Name ?? "";
        target.HasAccesses = source.Accesses.Any(a => a.AttendeeTypes.Any(t => t.Id == source.AttendeeTypeId));
        target.ContactPersonId = source.ContactPersonId;
        target.ContactPerson = source.ContactPerson;
        target.ContactPersonFirstName = source.ContactPerson?.FirstName;
        target.ContactPersonLastName = source.ContactPerson?.LastName ?? "";
        target.LocationId = source.LocationId;
        target.LocationName = source.Location?.Name ?? "";
        target.ExtUid = source.ExtUid;
        target.IcsSequence = source.IcsSequence;
    }
}
