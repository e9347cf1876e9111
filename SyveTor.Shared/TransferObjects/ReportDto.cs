/*
 * Describes a report by name, description and file name, plus named parameters that each record a
 * value and its runtime type.
 */
namespace SyveTor.Shared.TransferObjects;

public class ReportDto
{
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public List<ReportParam> Params { get; set; } = [];
}

public class ReportParam(string name, object value)
{
    public string Name { get; set; } = name;
    /// <summary>
    /// Taken from value.GetType() at construction, so value must not be null; ReportParam("Count",
    /// 5) gets DataType Int32.
    /// </summary>
    public Type DataType { get; set; } = value.GetType();
    public object Value { get; set; } = value;
}
