/*
 * Location list row as a record, so two instances are equal when Id, Name and ShortName all match;
 * built from a Location by CopyTo.
 */
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

public record ListLocationDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string ShortName { get; set; }

    public ListLocationDto() { }
    public ListLocationDto(Location value) => CopyTo(value, this);

    public static void CopyTo(Location source, ListLocationDto target)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        target.ShortName = source.ShortName;
    }
}
