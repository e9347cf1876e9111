/*
 * Represents an operation outcome as a status plus message, created through the static factories
 * because the constructors are protected; Warning and Success both count as success, and only Fail
 * sets IsError.
 */
namespace SyveTor.Shared.Results
{
    public class Result : IResult
    {
        public string Message { get; }
        public bool IsSuccess => Status != ResultStatus.Fail;
        public bool IsError => Status == ResultStatus.Fail;
        public ResultStatus Status { get; }

        protected Result(ResultStatus status)
        {
            Status = status;
            // Results without a message carry an empty string, so the string conversion does not
            // yield null for them.
            Message = string.Empty;
        }

        protected Result(ResultStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        /// <summary>
        /// Allows a Result to be used directly as a condition, where a Warning converts to true.
        /// </summary>
        public static implicit operator bool(Result r)
        {
            return r.IsSuccess;
        }

        public static implicit operator string(Result r)
        {
            return r.Message;
        }

        public static Result Success()
        {
            return new Result(ResultStatus.Success);
        }

        public static Result Success(string message)
        {
            return new Result(ResultStatus.Success, message);
        }

        public static Result Warning()
        {
            return new Result(ResultStatus.Warning);
        }

        public static Result Warning(string message)
        {
            return new Result(ResultStatus.Warning, message);
        }

        public static Result Fail()
        {
            return new Result(ResultStatus.Fail);
        }

        public static Result Fail(string message)
        {
            return new Result(ResultStatus.Fail, message);
        }
    }
}
