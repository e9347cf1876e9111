/*
 * Immutable outcome of checking whether a document is needed, created only through the static
 * factory methods. GetResult converts it to a general Result. None, Valid and AlmostExpired
 * succeed, so an almost expired document still passes and keeps its message. Any other status
 * fails with its message.
 */
using SyveTor.Shared.Entities;
using SyveTor.Shared.Results;

namespace SyveTor.Shared.TransferObjects;

public readonly struct DocumentNeededStatusResult
{
    public DocumentNeededStatus Status { get; }
    public string Message { get; }

    private DocumentNeededStatusResult(DocumentNeededStatus status, string message)
    {
        Status = status;
        Message = message;
    }

    public static DocumentNeededStatusResult Success()
        => new(DocumentNeededStatus.Valid, string.Empty);

    public static DocumentNeededStatusResult None()
        => new(DocumentNeededStatus.None, string.Empty);

    /// <summary>
    /// Accepts any status; passing None, Valid or AlmostExpired here still yields a success from
    /// GetResult.
    /// </summary>
    public static DocumentNeededStatusResult Fail(DocumentNeededStatus status, string message)
        => new(status, message);

    public static DocumentNeededStatusResult AlmostExpired(string message)
        => new(DocumentNeededStatus.AlmostExpired, message);

    public Result GetResult()
    {
        return Status is DocumentNeededStatus.None or DocumentNeededStatus.Valid
            or DocumentNeededStatus.AlmostExpired
            ? Result.Success(Message)
            : Result.Fail(Message);
    }
}
