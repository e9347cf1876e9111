using Mapster;
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// Access in selection lists. Two instances with the same Id are equal, so selections loaded with
/// an event match the entries of the full access list.
/// </summary>
public class SelectAccessDto : BaseDto
{
    public string? Name { get; set; }

    /// <summary>
    /// The access' reference number.
    /// </summary>
    public string? ShortName { get; set; }

    public int LocationId { get; set; }

    /// <summary>
    /// Marks an access given by the attendee type, which cannot be deselected.
    /// </summary>
    public bool IsLocked { get; set; }

    /// <summary>
    /// Ids of the attendee types that grant this access. Filled only by the constructor, which
    /// needs the AttendeeTypes navigation loaded.
    /// </summary>
    [AdaptIgnore]
    public List<int> AttendeeTypes { get; set; } = [];

    public SelectAccessDto() { }
    public SelectAccessDto(Access value) => CopyTo(value, this);

    public static void CopyTo(Access source, SelectAccessDto target)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        target.ShortName = source.RefNo;
        target.LocationId = source.LocationId ?? 0;
        target.AttendeeTypes = source.AttendeeTypes.Select(p => p.Id).ToList();
    }

    public override bool Equals(object? obj) => obj is SelectAccessDto other && other.Id == Id;

    public override int GetHashCode() => Id.GetHashCode();
}

/// <summary>
/// Compares accesses by Id.
/// </summary>
public class SelectAccessDtoComparer : IEqualityComparer<SelectAccessDto>
{
    public bool Equals(SelectAccessDto? x, SelectAccessDto? y) => x is null ? y is null : y is not null && x.Id == y.Id;

    public int GetHashCode(SelectAccessDto obj) => obj.Id.GetHashCode();
}
