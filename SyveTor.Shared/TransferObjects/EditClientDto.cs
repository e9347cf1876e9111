/*
 * Client edit form copied both ways with the Client entity.
 */
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

public class EditClientDto : BaseDto
{
    public string Name { get; set; }
    public ICollection<Location> Locations { get; set; } = new List<Location>();

    public EditClientDto() { }
    public EditClientDto(Client value) => CopyTo(value, this);

    public static void CopyTo(Client source, EditClientDto target)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        // Shares the entity's own collection object, not a copy.
        target.Locations = source.Locations;
    }

    public static void CopyTo(EditClientDto source, Client target)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        // Merges instead of replacing: locations absent from the DTO are removed and new ones
        // added.
        MapList(source.Locations, target.Locations);
    }
}
