using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace SyveTor.Data.Helpers;

/// <summary>
/// Lets SQLite run the given T-SQL of the dashboard's presence counts: before a command runs,
/// DATEADD(day, n, GETDATE()), GETDATE() and CONVERT(Date, x) become SQLite's date functions.
/// </summary>
public class SqliteDateCommandInterceptor : DbCommandInterceptor
{
    public override DbCommand CommandInitialized(CommandEndEventData eventData, DbCommand result)
    {
        result.CommandText = Regex.Replace(result.CommandText, @"DATEADD\(day, (\d+), GETDATE\(\)\)", "datetime('now', 'localtime', '+$1 day')")
            .Replace("GETDATE()", "datetime('now', 'localtime')")
            .Replace("CONVERT(Date, ", "date(");
        return result;
    }
}
