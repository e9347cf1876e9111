namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// A present person as kept in the presence state. Mapster fills Id, names, CompanyName (from
/// Company.Name) and LastBooking from a Person; Events is keyed by attendee id. Every property has
/// a concrete type, as the evacuation report builds a table column from each.
/// </summary>
public class PresenceDto : BaseDto
{
    public int? PersonId => Id;
    public string? FirstName { get; set; }
    public string LastName { get; set; } = "";
    public string? CompanyName { get; set; }
    public DateTime? LastBooking { get; set; }
    /// <summary>From a Person: the location of the last booking.</summary>
    [Mapster.AdaptMember("LastBookingLocationId")]
    public int LocationId { get; set; }
    public DocumentNeededStatusResult DocumentStatus { get; set; }
    public Dictionary<int, EventPresenceDto> Events { get; set; } = new();

    /// <summary>
    /// True when every event the person is present for has already ended; false without events.
    /// </summary>
    public bool IsOverdue => Events.Count > 0 && Events.Values.All(e => e.EndDate < DateTime.Now);
}
