// Stand-in for DevExpress.Data.Linq's instant feedback source (not served): hands the grid the queryable its callback sets.
namespace DevExpress.Data.Linq;

public class GetQueryableEventArgs : EventArgs
{
    public string? KeyExpression { get; set; }
    public IQueryable? QueryableSource { get; set; }
}

public class EntityInstantFeedbackSource(Action<GetQueryableEventArgs> getQueryable) : IDisposable
{
    private GetQueryableEventArgs? _args;

    /// <summary>The queryable the callback gives, asked for once, when the grid first loads.</summary>
    internal IQueryable? Queryable => (_args ??= Ask()).QueryableSource;

    private GetQueryableEventArgs Ask()
    {
        var args = new GetQueryableEventArgs();
        getQueryable(args);
        return args;
    }

    public void Dispose() => _args = null;
}
