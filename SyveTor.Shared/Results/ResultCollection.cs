/*
 * Collects Result objects from several operations and summarises them: overall success, filtered
 * views by outcome, and a comma-joined message built from the failures.
 */
using System.Collections;
using System.Collections.ObjectModel;

namespace SyveTor.Shared.Results;

public sealed class ResultCollection : IEnumerable<Result>
{
    private readonly Collection<Result> _results;

    public ResultCollection()
    {
        _results = new Collection<Result>();
    }

    /// <summary>
    /// True for an empty collection, since All over no items succeeds.
    /// </summary>
    public bool IsSuccess => _results.All(result => result.IsSuccess);

    public IEnumerable<Result> GetAll => _results;
    /// <summary>
    /// These views are lazy and re-run their filter on each enumeration, so later Adds show up in
    /// them.
    /// </summary>
    public IEnumerable<Result> GetFailed => _results.Where(p => p.IsSuccess == false);
    public IEnumerable<Result> GetWarning => _results.Where(p => p.Status == ResultStatus.Warning);
    public IEnumerable<Result> GetSucceeded => _results.Where(p => p.IsSuccess);

    public string Messages => GetMessages();

    public IEnumerator<Result> GetEnumerator()
    {
        return _results.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public string GetMessages()
    {
        // Failures with messages "a" and "b" give "a, b"; with no failures the result is an empty
        // string.
        IList<string> messages = GetFailed.Select(a => a.Message).ToList();

        if (messages.Count >= 1)
        {
            return messages.Aggregate((current, next) => current + ", " + next);
        }

        return string.Empty;
    }

    public ResultCollection Add(Result result)
    {
        _results.Add(result);

        return this;
    }

    public void Add(ResultCollection results)
    {
        foreach (Result result in results)
        {
            _results.Add(result);
        }
    }
}
