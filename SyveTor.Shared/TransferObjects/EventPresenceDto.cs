using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// Event data kept per attendee in a presence entry; ContactPerson is the contact's full name.
/// </summary>
public class EventPresenceDto
{
    public int EventId { get; set; }
    public string Description { get; set; } = "";
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int LocationId { get; set; }
    public int AttendeeTypeId { get; set; }
    public string? ContactPerson { get; set; }

    public EventPresenceDto() { }

    /// <summary>
    /// Reads the ContactPerson navigation; without it the contact name stays null.
    /// </summary>
    public EventPresenceDto(Event value)
    {
        EventId = value.Id;
        Description = value.Description;
        StartDate = value.StartDate;
        EndDate = value.EndDate;
        LocationId = value.LocationId;
        AttendeeTypeId = value.AttendeeTypeId;
        ContactPerson = value.ContactPerson?.FullName;
    }
}
