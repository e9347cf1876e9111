/*
 * Immutable event data carrying a person's id, an optional comment and the new blocked state.
 */
namespace SyveTor.Shared.Events;

public class BlockingChangedEventArgs
{
    public int PersonId { get; }
    public string? Comment { get; }
    public bool Blocked { get; }

    public BlockingChangedEventArgs(int personId, string? comment, bool blocked)
    {
        PersonId = personId;
        Comment = comment;
        Blocked = blocked;
    }
}
