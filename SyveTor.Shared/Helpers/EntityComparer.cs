using SyveTor.Shared.Entities;

namespace SyveTor.Shared.Helpers;

/// <summary>
/// Compares entities by their key, so different instances of one stored row are equal.
/// </summary>
public class EntityComparer<T> : IEqualityComparer<T> where T : IEntity
{
    public bool Equals(T? x, T? y) => x is null ? y is null : y is not null && x.Id == y.Id;

    public int GetHashCode(T obj) => obj.Id.GetHashCode();
}
