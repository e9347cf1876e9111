// Stand-in for FastReport.Data: the parameters and data connections a template declares in its Dictionary.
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
}

public class ReportDictionary
{
    public List<DataConnection> Connections { get; } = [];
}
