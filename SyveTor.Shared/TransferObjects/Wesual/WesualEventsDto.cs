/*
 * Nested data shapes for a list of locations and events. Each event holds its time span, a
 * location id, a contact and participants with their companies. Every string starts empty and
 * every nested object or list starts allocated, so a fresh instance has no nulls to check.
 */
namespace SyveTor.Shared.TransferObjects.Wesual;

public class WesualEventsDto
{
    public IReadOnlyList<WesualLocation> Locations { get; set; } = new List<WesualLocation>();
    public IList<WesualEvent> Events { get; set; } = new List<WesualEvent>();
}

public class WesualLocation
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class WesualEvent
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int LocationId { get; set; }
    public WesualContact Contact { get; set; } = new();
    public IList<WesualParticipant> Participants { get; set; } = new List<WesualParticipant>();
}

public class WesualParticipant
{
    public string Name { get; set; } = string.Empty;
    public WesualCompany Company { get; set; } = new();
}

public class WesualCompany
{
    public string Name { get; set; } = string.Empty;
    public string LogoUrl { get; set; } = string.Empty;
}

public class WesualContact
{
    public string Name { get; set; } = string.Empty;
}
