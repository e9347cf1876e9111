namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// Country entry for pick lists.
/// </summary>
public class ListCountryDto : BaseDto
{
    public string Name { get; set; } = "";
}
