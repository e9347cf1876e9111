using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;

namespace SyveTor.Shared.TransferObjects;

public abstract class BaseDto : IBaseDto
{
    public int Id { get; set; }
    /// <summary>
    /// Syncs target to source using EntityComparer equality; target keeps its own instances for
    /// matching items.
    /// </summary>
    protected static void MapList<T>(ICollection<T> source, ICollection<T> target)
        where T : IEntity
    {
        var comparer = new EntityComparer<T>();

        // We need to remove all items that are NOT in the source
        var diffs = target.Except(source, comparer);
        // ToList materialises the diff before removing, since Except is lazy and would read target
        // while it changes.
        foreach (var itemToBeDestroyed in diffs.ToList())
        {
            target.Remove(itemToBeDestroyed);
        }

        // We need to add all items that aren't in the target
        foreach (var itemToBeCreate in source)
        {
            // Items already present are not replaced, so changes on source instances with a
            // matching entity are not applied.
            if (!target.Contains(itemToBeCreate, comparer))
            {
                target.Add(itemToBeCreate);
            }
        }
    }
}
