/*
 * Pairs enum values with their display text from GetDisplayName, either for all non-ignored
 * members of the enum or for a given set.
 */
using SyveTor.Shared.Attributes;
using SyveTor.Shared.Helpers;

namespace SyveTor.Shared.Enums;

public class EnumWrapper<T> where T : Enum
{
    private EnumWrapper(T type, string displayText)
    {
        Type = type;
        DisplayText = displayText;
    }

    public T Type { get; }

    public string DisplayText { get; }

    /// <summary>
    /// Enum.GetValues lists members in ascending order of their unsigned underlying values. Members
    /// for which EnumHelper.HasAttribute&lt;EnumIgnoreAttribute&gt; returns true are dropped. With
    /// withNull the list starts with a null entry, so three kept members give four items, and
    /// callers must handle index 0 being null.
    /// </summary>
    public static IList<EnumWrapper<T>> GetValues(bool withNull = false)
    {
        var list = Enum.GetValues(typeof(T)).OfType<T>()
            .Where(t => !EnumHelper.HasAttribute<EnumIgnoreAttribute>(t))
            .Select(type => new EnumWrapper<T>(type, type.GetDisplayName()));

        if (withNull)
            list = list.Prepend(null!);

        return list.ToList();
    }

    /// <summary>
    /// Keeps the caller's order and adds no ignore filtering and no null entry.
    /// </summary>
    public static IList<EnumWrapper<T>> GetValues(IEnumerable<T> enums)
    {
        return enums.Select(type => new EnumWrapper<T>(type, type.GetDisplayName())).ToList();
    }
}
