namespace SyveTor.Shared.Entities;

/// <summary>
/// Marks entities whose changes are written to the change log.
/// </summary>
public interface IAuditable
{
}
