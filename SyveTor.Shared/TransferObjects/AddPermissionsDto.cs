/*
 * Carries an event's id, description, date range and access list for granting permissions,
 * together with badge references that the event-based mapping leaves empty.
 */
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

public class AddPermissionsDto
{
    public int EventId { get; set; }
    public string? EventDescription { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public ICollection<Access> Accesses { get; set; } = [];
    public List<BadgeReferenceDto> BadgeReferences { get; set; } = [];

    public AddPermissionsDto()
    {
    }

    public AddPermissionsDto(Event value) => CopyTo(value, this);

    public static void CopyTo(Event source, AddPermissionsDto target)
    {
        target.EventId = source.Id;
        target.EventDescription = source.Description;
        target.EndDate = source.EndDate;
        target.StartDate = source.StartDate;
        // Assigns the event's own Accesses collection reference, so the DTO and the event share
        // one collection.
        target.Accesses = source.Accesses;
    }
}
