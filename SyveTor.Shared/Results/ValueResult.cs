/*
 * Carries an operation's outcome status, an optional message and a value, built only through the
 * static Success, Warning and Fail factories.
 */
namespace SyveTor.Shared.Results;

public class ValueResult<T> : IValueResult<T>
{
    public string Message { get; } = string.Empty;
    private ValueResult(ResultStatus status, T value)
    {
        Status = status;
        Value = value;
    }

    private ValueResult(ResultStatus status, T value, string message)
    {
        Status = status;
        Message = message;
        Value = value;
    }

    public ResultStatus Status { get; }

    public T Value { get; set; }

    /// <summary>
    /// Warnings count as success; only Fail makes IsSuccess false and IsError true.
    /// </summary>
    public bool IsSuccess => Status is not ResultStatus.Fail;

    public bool IsError => Status == ResultStatus.Fail;

    /// <summary>
    /// Lets a result be tested directly in a condition, or used where a string is expected, giving
    /// its Message, which is empty unless a message overload was used.
    /// </summary>
    public static implicit operator bool(ValueResult<T> r) => r.IsSuccess;
    public static implicit operator string(ValueResult<T> r)=> r.Message;

    public static ValueResult<T> Success(T value) =>
        new(ResultStatus.Success, value);

    public static ValueResult<T> Success(T value, string message) =>
        new(ResultStatus.Success, value, message);

    public static ValueResult<T> Warning(T value) =>
        new(ResultStatus.Warning, value);

    public static ValueResult<T> Warning(T value, string message) =>
        new(ResultStatus.Warning, value, message);

    public static ValueResult<T> Fail(T value) =>
        new(ResultStatus.Fail, value);

    public static ValueResult<T> Fail(T value, string message) =>
        new(ResultStatus.Fail, value, message);
}
