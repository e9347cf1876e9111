namespace SyveTor.Shared.Results;

/// <summary>
/// Common result shape; Status decides how Message is displayed.
/// </summary>
public interface IResult
{
    /// <summary>
    /// Description or full error message
    /// </summary>
    string Message { get; }

    /// <summary>
    /// Indicates if the execution was successful. If false an exception/error was tracked
    /// </summary>
    bool IsSuccess { get; }

    /// <summary>
    /// An enum symbolizing a flag that indicates the display type of the result messages.
    /// </summary>
    ResultStatus Status { get; }
}

/// <summary>
/// Adds a payload to a result; Value is settable so callers can fill it after creation.
/// </summary>
public interface IValueResult<T> : IResult
{
    T Value { get; set; }
}
