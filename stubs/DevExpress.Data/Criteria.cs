// Stand-in for DevExpress.Data.Filtering (not served): the criteria the grid turns into a Where over its data.
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace DevExpress.Data.Filtering;

/// <summary>
/// Only the six comparisons exist in this stub, whereas the DevExpress enum also has arithmetic and
/// bitwise operator types.
/// </summary>
public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual }

public abstract class CriteriaOperator
{
    public static CriteriaOperator FromLambda<T>(Expression<Func<T, bool>> lambda) => new LambdaCriteria(lambda);

    /// <summary>All given criteria; null ones are left out, and null when none is left.</summary>
    public static CriteriaOperator? And(params CriteriaOperator?[] operands) =>
        operands.OfType<CriteriaOperator>().ToList() is { Count: > 0 } all ? new AndCriteria(all) : null;

    sealed class AndCriteria(List<CriteriaOperator> operands) : CriteriaOperator
    {
        internal override Expression ToExpression(ParameterExpression item) =>
            operands.Select(o => o.ToExpression(item)).Aggregate(Expression.AndAlso);
    }

    internal abstract Expression ToExpression(ParameterExpression item);

    /// <summary>The criteria as a predicate over elementType, for Queryable.Where.</summary>
    internal LambdaExpression ToLambda(Type elementType)
    {
        var item = Expression.Parameter(elementType, "x");
        return Expression.Lambda(ToExpression(item), item);
    }

    /// <summary>source.Where(criteria), built on the source's own provider.</summary>
    internal static IQueryable Where(IQueryable source, CriteriaOperator criteria) =>
        Where(source, criteria.ToLambda(source.ElementType));

    internal static IQueryable Where(IQueryable source, LambdaExpression predicate) =>
        source.Provider.CreateQuery(Expression.Call(typeof(Queryable), nameof(Queryable.Where), [source.ElementType],
            source.Expression, Expression.Quote(predicate)));

    /// <summary>A (dotted) property path on item.</summary>
    internal static Expression Property(Expression item, string path) =>
        path.Split('.').Aggregate(item, Expression.PropertyOrField);

    /// <summary>A value as a captured variable of the given type, so a database provider sends it as a parameter.</summary>
    internal static Expression Parameter(object? value, Type type)
    {
        var target = Nullable.GetUnderlyingType(type) ?? type;
        if (value is not null && !target.IsInstanceOfType(value))
            value = target.IsEnum ? Enum.Parse(target, value.ToString()!) : Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        var box = Activator.CreateInstance(typeof(StrongBox<>).MakeGenericType(type), value)!;
        return Expression.Field(Expression.Constant(box), "Value");
    }

    sealed class LambdaCriteria(LambdaExpression lambda) : CriteriaOperator
    {
        internal override Expression ToExpression(ParameterExpression item) =>
            new Rebind(lambda.Parameters[0], item).Visit(lambda.Body);

        // The lambda may be written for another type than the grid's rows: its properties are then taken by name.
        sealed class Rebind(ParameterExpression from, ParameterExpression to) : ExpressionVisitor
        {
            protected override Expression VisitMember(MemberExpression node) =>
                node.Expression == from && from.Type != to.Type ? Expression.PropertyOrField(to, node.Member.Name) : base.VisitMember(node);

            protected override Expression VisitParameter(ParameterExpression node) =>
                node != from ? node : from.Type == to.Type ? to : throw new NotSupportedException("Only property access on the row is supported.");
        }
    }
}

public class OperandProperty(string propertyName) : CriteriaOperator
{
    internal string PropertyName { get; } = propertyName;

    internal override Expression ToExpression(ParameterExpression item) => Property(item, PropertyName);
}

public class OperandValue(object? value) : CriteriaOperator
{
    public object? Value { get; } = value;

    internal override Expression ToExpression(ParameterExpression item) => Expression.Constant(Value);
}

public class BinaryOperator : CriteriaOperator
{
    public BinaryOperator(CriteriaOperator leftOperand, object? value, BinaryOperatorType type)
    {
        LeftOperand = leftOperand;
        RightOperand = value as CriteriaOperator ?? new OperandValue(value);
        OperatorType = type;
    }

    public BinaryOperator(string propertyName, object? value, BinaryOperatorType type) : this(new OperandProperty(propertyName), value, type) { }

    public CriteriaOperator LeftOperand { get; }
    public CriteriaOperator RightOperand { get; }
    internal BinaryOperatorType OperatorType { get; }

    internal override Expression ToExpression(ParameterExpression item)
    {
        var left = LeftOperand.ToExpression(item);
        var right = RightOperand is OperandValue v ? Parameter(v.Value, left.Type) : RightOperand.ToExpression(item);
        return OperatorType switch
        {
            BinaryOperatorType.Equal => Expression.Equal(left, right),
            BinaryOperatorType.NotEqual => Expression.NotEqual(left, right),
            BinaryOperatorType.Greater => Expression.GreaterThan(left, right),
            BinaryOperatorType.Less => Expression.LessThan(left, right),
            BinaryOperatorType.LessOrEqual => Expression.LessThanOrEqual(left, right),
            _ => Expression.GreaterThanOrEqual(left, right),
        };
    }
}
