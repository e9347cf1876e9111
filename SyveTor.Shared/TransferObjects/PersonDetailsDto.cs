using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// Header data of the person detail page; FreeFields holds the active free fields by display name.
/// </summary>
public class PersonDetailsDto : BaseDto, IFreeFieldDto
{
    public string FullName { get; set; } = "";
    public bool IsBlocked { get; set; }
    public bool IsDeleted { get; set; }

    public IDictionary<string, string> FreeFields { get; set; } = new Dictionary<string, string>();

    public PersonDetailsDto() { }
    public PersonDetailsDto(Person value) => CopyTo(value, this);

    public static void CopyTo(Person source, PersonDetailsDto target)
    {
        target.Id = source.Id;
        target.FullName = source.FullName;
        target.IsBlocked = source.IsBlocked;
        target.IsDeleted = source.IsDeleted;
    }
}
