// Stand-in for the DevExpress.Blazor grid data sources (not served): the grid's filter, sort and page run as a query over the IQueryable.
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;

namespace DevExpress.Blazor;

/// <summary>What the grid asks for: its filters (count), plus sort and page (items), applied to the source query.</summary>
public class GridCustomDataSourceCountOptions
{
    internal Func<IQueryable, IQueryable> Apply { get; init; } = q => q;
}

public class GridCustomDataSourceItemsOptions
{
    internal Func<IQueryable, IQueryable> Apply { get; init; } = q => q;
}

internal interface IGridDataSource
{
    Type ElementType { get; }
    Task<int> GetItemCountAsync(GridCustomDataSourceCountOptions options, CancellationToken cancellationToken);
    Task<IList> GetItemsAsync(GridCustomDataSourceItemsOptions options, CancellationToken cancellationToken);
}

public class GridDevExtremeDataSource<T>(IQueryable<T> source) : IGridDataSource
{
    Type IGridDataSource.ElementType => typeof(T);

    public virtual Task<int> GetItemCountAsync(GridCustomDataSourceCountOptions options, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(((IQueryable<T>)options.Apply(source)).Count());
    }

    public virtual async Task<IList> GetItemsAsync(GridCustomDataSourceItemsOptions options, CancellationToken cancellationToken)
    {
        var query = (IQueryable<T>)options.Apply(source);
        if (query is not IAsyncEnumerable<T> rows) return query.ToList();
        var list = new List<T>();
        await foreach (var row in rows.WithCancellation(cancellationToken)) list.Add(row);
        return list;
    }
}

/// <summary>Query and reflection helpers of the grid and the list editors.</summary>
internal static class GridQuery
{
    /// <summary>Any data the grid accepts as a data source over its rows.</summary>
    internal static IGridDataSource? ToSource(object? data)
    {
        if (data is IGridDataSource source) return source;
        var query = data switch
        {
            null => null,
            DevExpress.Data.Linq.EntityInstantFeedbackSource f => f.Queryable,
            IQueryable q => q,
            IEnumerable e => e.AsQueryable(),
            _ => throw new ArgumentException($"The grid cannot show data of type {data.GetType()}.")
        };
        return query is null ? null
            : (IGridDataSource)Activator.CreateInstance(typeof(GridDevExtremeDataSource<>).MakeGenericType(query.ElementType), query)!;
    }

    static IQueryable Call(IQueryable q, string method, params Expression[] args) =>
        q.Provider.CreateQuery(Expression.Call(typeof(Queryable), method,
            method.StartsWith("Then") || method.StartsWith("Order") ? [q.ElementType, ((LambdaExpression)((UnaryExpression)args[0]).Operand).ReturnType] : [q.ElementType],
            [q.Expression, .. args]));

    internal static IQueryable Sort(IQueryable q, IEnumerable<(string Field, bool Descending)> sort)
    {
        bool first = true;
        foreach (var (field, desc) in sort)
        {
            var x = Expression.Parameter(q.ElementType, "x");
            var key = Expression.Quote(Expression.Lambda(DevExpress.Data.Filtering.CriteriaOperator.Property(x, field), x));
            q = Call(q, (first ? "OrderBy" : "ThenBy") + (desc ? "Descending" : ""), key);
            first = false;
        }
        return q;
    }

    internal static IQueryable Page(IQueryable q, int skip, int take) =>
        Call(Call(q, nameof(Queryable.Skip), Expression.Constant(skip)), nameof(Queryable.Take), Expression.Constant(take));

    static readonly MethodInfo ToLower = typeof(string).GetMethod(nameof(string.ToLower), Type.EmptyTypes)!;
    static readonly MethodInfo Contains = typeof(string).GetMethod(nameof(string.Contains), [typeof(string)])!;

    /// <summary>Rows where any of the string fields contains text, ignoring case.</summary>
    internal static IQueryable ContainsText(IQueryable q, IEnumerable<string> fields, string text)
    {
        var x = Expression.Parameter(q.ElementType, "x");
        var value = DevExpress.Data.Filtering.CriteriaOperator.Parameter(text.ToLowerInvariant(), typeof(string));
        Expression? any = null;
        foreach (var field in fields)
        {
            var member = DevExpress.Data.Filtering.CriteriaOperator.Property(x, field);
            if (member.Type != typeof(string)) continue;
            var test = Expression.AndAlso(Expression.NotEqual(member, Expression.Constant(null, typeof(string))),
                Expression.Call(Expression.Call(member, ToLower), Contains, value));
            any = any is null ? test : Expression.OrElse(any, test);
        }
        return any is null ? q : DevExpress.Data.Filtering.CriteriaOperator.Where(q, Expression.Lambda(any, x));
    }

    /// <summary>The type of a (dotted) property path, or null when the type has no such property.</summary>
    internal static Type? FieldType(Type type, string path)
    {
        foreach (var name in path.Split('.'))
        {
            var p = type.GetProperty(name);
            if (p is null) return null;
            type = p.PropertyType;
        }
        return type;
    }

    internal static object? Get(object? item, string? path)
    {
        if (string.IsNullOrEmpty(path)) return item;
        foreach (var name in path.Split('.'))
            item = item?.GetType().GetProperty(name)?.GetValue(item);
        return item;
    }

    internal static string Format(object? value, string? format) => value switch
    {
        null => "",
        _ when string.IsNullOrEmpty(format) => value.ToString() ?? "",
        _ when format.Contains('{') => string.Format(format, value),
        IFormattable f => f.ToString(format, null),
        _ => value.ToString() ?? "",
    };
}
