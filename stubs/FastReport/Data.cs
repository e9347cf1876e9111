// Stand-in for FastReport.Data: the parameters and data connections a template declares in its Dictionary; a
// connection's table data sources run their SQL on the program's database (an SQLite file, else SQL Server).
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;

namespace FastReport.Data;

public class Parameter
{
    public string Name { get; set; } = "";
    public Type DataType { get; set; } = typeof(string);
    internal object? Value { get; set; }
}

public class DataConnection
{
    public string ConnectionString { get; set; } = "";
    internal List<(string Name, string Sql, Dictionary<string, string> Parameters)> Tables { get; } = [];

    /// <summary>Runs each table's query with its parameters (named after report parameters) and returns the tables.</summary>
    internal IEnumerable<DataTable> Load(Func<string, object?> parameter)
    {
        if (Tables.Count == 0 || string.IsNullOrWhiteSpace(ConnectionString))
            yield break;
        using var connection = Open();
        foreach (var (name, sql, parameters) in Tables)
        {
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var (paramName, reportParam) in parameters)
            {
                var p = command.CreateParameter();
                p.ParameterName = "@" + paramName;
                p.Value = parameter(reportParam) ?? DBNull.Value;
                command.Parameters.Add(p);
            }

            var table = new DataTable(name);
            using (var reader = command.ExecuteReader())
                table.Load(reader);
            yield return table;
        }
    }

    /// <summary>A connection string SQLite understands opens an SQLite file; any other goes to SQL Server.</summary>
    private DbConnection Open()
    {
        DbConnection connection;
        try
        {
            connection = new SqliteConnection(new SqliteConnectionStringBuilder(ConnectionString) { Mode = SqliteOpenMode.ReadOnly }.ToString());
        }
        catch (ArgumentException)
        {
            connection = new SqlConnection(ConnectionString);
        }

        connection.Open();
        return connection;
    }
}

public class ReportDictionary
{
    public List<DataConnection> Connections { get; } = [];
}
