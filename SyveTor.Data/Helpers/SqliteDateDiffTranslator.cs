/*
 * Adds a SQLite translation for SQL Server's EF.Functions.DateDiffDay and DateDiffMinute next to
 * the translators the SQLite base provider already has. The provider registers one
 * DateDiffTranslator. It reduces start and end to whole days or whole minutes, subtracts them and
 * converts the result to int. For every other method it returns null, so other translators can
 * handle the call.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;
using Microsoft.EntityFrameworkCore.Sqlite.Query.Internal;

namespace SyveTor.Data.Helpers;

#pragma warning disable EF1001
/// <summary>
/// Lets SQLite run the queries written with SQL Server's EF.Functions.DateDiffDay and DateDiffMinute:
/// both count the day or minute boundaries between start and end, as SQL Server does.
/// </summary>
public class SqliteDateDiffTranslatorProvider : SqliteMethodCallTranslatorProvider
{
    public SqliteDateDiffTranslatorProvider(RelationalMethodCallTranslatorProviderDependencies dependencies)
        : base(dependencies)
    {
        AddTranslators([new DateDiffTranslator(dependencies.SqlExpressionFactory)]);
    }

    private sealed class DateDiffTranslator(ISqlExpressionFactory sql) : IMethodCallTranslator
    {
        public SqlExpression? Translate(SqlExpression? instance, MethodInfo method, IReadOnlyList<SqlExpression> arguments,
            IDiagnosticsLogger<DbLoggerCategory.Query> logger)
        {
            // For these static extension methods, arguments[0] is the EF.Functions instance, so
            // start and end are arguments[1] and arguments[2].
            if (method.DeclaringType != typeof(SqlServerDbFunctionsExtensions))
                return null;

            // date() drops the time before julianday, so 23:50 on one day and 00:10 on the next
            // differ by exactly 1.0 and give 1.
            return method.Name switch
            {
                nameof(SqlServerDbFunctionsExtensions.DateDiffDay) =>
                    Difference(Function("julianday", Function("date", arguments[1])), Function("julianday", Function("date", arguments[2]))),
                nameof(SqlServerDbFunctionsExtensions.DateDiffMinute) =>
                    Difference(Minutes(arguments[1]), Minutes(arguments[2])),
                _ => null
            };
        }

        /// <summary>
        /// strftime('%s') gives Unix seconds, and integer division by 60 gives a minute index, so
        /// 10:00:59 and 10:01:00 are one index apart and give 1.
        /// </summary>
        private SqlExpression Minutes(SqlExpression date) =>
            sql.Divide(sql.Convert(Function("strftime", sql.Constant("%s"), date), typeof(long)), sql.Constant(60L));

        private SqlExpression Difference(SqlExpression start, SqlExpression end) =>
            sql.Convert(sql.Subtract(end, start), typeof(int));

        /// <summary>
        /// Each SQL function is typed double and nullable, and it yields null when any argument is
        /// null; Difference turns the result into int.
        /// </summary>
        private SqlExpression Function(string name, params SqlExpression[] args) =>
            sql.Function(name, args, nullable: true, argumentsPropagateNullability: args.Select(_ => true), typeof(double));
    }
}
