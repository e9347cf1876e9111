/*
 * Outcome kinds an IResult reports; Success is 0, the default.
 */
namespace SyveTor.Shared.Results;

public enum ResultStatus
{
    Success,
    Warning,
    Fail
}
