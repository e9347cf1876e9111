// Stand-in for FastReport's Report: reads a plain .frx template (text objects, Dictionary parameters and connections
// with their SQL table sources, data bands naming a registered or queried data source), fills its [Parameter] and [Source.Field] expressions and exports the
// prepared text as PDF or JPEG pages, or prints it through the System.Drawing.Printing stand-in.
using System.Data;
using System.Drawing.Printing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using FastReport.Data;
using FastReport.Export;
using FastReport.Export.Image;
using FastReport.Export.Pdf;

namespace FastReport;

public class ReportInfo
{
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
}

public class PrintSettings
{
    public string Printer { get; set; } = "";
    public bool ShowDialog { get; set; } = true;
}

/// <summary>Base of the report objects: each knows the report it belongs to.</summary>
public abstract class Base
{
    public Report Report { get; protected init; } = null!;
}

public partial class Report : Base, IDisposable
{
    private XElement? _template;
    private readonly Dictionary<string, DataTable> _data = [];
    private List<string[]>? _pages;

    public Report() => Report = this;

    public string FileName { get; private set; } = "";
    public ReportInfo ReportInfo { get; } = new();
    public List<Parameter> Parameters { get; } = [];
    public ReportDictionary Dictionary { get; } = new();
    public PrintSettings PrintSettings { get; } = new();

    public void Load(string fileName)
    {
        _template = XDocument.Load(fileName).Root!;
        FileName = fileName;
        ReportInfo.Name = (string?)_template.Attribute("ReportInfo.Name") ?? "";
        ReportInfo.Description = (string?)_template.Attribute("ReportInfo.Description") ?? "";
        Parameters.Clear();
        Dictionary.Connections.Clear();
        foreach (var e in _template.Element("Dictionary")?.Elements() ?? [])
        {
            if (e.Name.LocalName == "Parameter")
                Parameters.Add(new Parameter { Name = (string)e.Attribute("Name")!, DataType = Type.GetType((string?)e.Attribute("DataType") ?? "System.String", true)! });
            else if (e.Name.LocalName.EndsWith("Connection"))
            {
                var connection = new DataConnection { ConnectionString = (string?)e.Attribute("ConnectionString") ?? "" };
                foreach (var t in e.Elements("TableDataSource"))
                    connection.Tables.Add(((string)t.Attribute("Name")!, (string)t.Attribute("SelectCommand")!,
                        t.Elements("CommandParameter").ToDictionary(p => (string)p.Attribute("Name")!, p => ((string)p.Attribute("Expression")!).Trim('[', ']'))));
                Dictionary.Connections.Add(connection);
            }
        }
    }

    /// <summary>Each table is registered under its own name; the first one also under the given name.</summary>
    public void RegisterData(DataSet data, string name)
    {
        foreach (DataTable table in data.Tables)
            _data[table.TableName] = table;
        if (data.Tables.Count > 0)
            _data[name] = data.Tables[0];
    }

    /// <summary>Sets a declared parameter; an undeclared name is added with the value's type.</summary>
    public void SetParameterValue(string name, object value)
    {
        var parameter = Parameters.Find(p => p.Name == name);
        if (parameter == null)
            Parameters.Add(parameter = new Parameter { Name = name, DataType = value?.GetType() ?? typeof(object) });
        parameter.Value = value;
    }

    /// <summary>Fills the template's texts; false when nothing is loaded or an expression names no parameter or data.</summary>
    public bool Prepare()
    {
        try
        {
            PrepareCore();
            return true;
        }
        catch (Exception e) when (e is InvalidOperationException or ArgumentException)
        {
            _pages = null;
            return false;
        }
    }

    public Task PrepareAsync()
    {
        try
        {
            PrepareCore();
            return Task.CompletedTask;
        }
        catch (Exception e)
        {
            return Task.FromException(e);
        }
    }

    public void Export(PDFExport export, Stream stream) => export.Write(PreparedPages, stream);

    public void Export(PDFExport export, string fileName)
    {
        using var file = File.Create(fileName);
        Export(export, file);
    }

    public void Export(ImageExport export, string fileName) => export.Write(PreparedPages, fileName);

    /// <summary>Prepares the report and sends it as a PDF to the printer named in PrintSettings (or the default one).</summary>
    public void Print()
    {
        PrepareCore();
        using var pdf = new MemoryStream();
        Export(new PDFExport(), pdf);
        var printer = new PrinterSettings();
        if (!string.IsNullOrEmpty(PrintSettings.Printer))
            printer.PrinterName = PrintSettings.Printer;
        printer.Print(Path.GetFileNameWithoutExtension(FileName), pdf.ToArray());
    }

    public void Dispose() => _data.Clear();

    private List<string[]> PreparedPages => _pages ?? throw new InvalidOperationException("The report has not been prepared.");

    private void PrepareCore()
    {
        if (_template == null)
            throw new InvalidOperationException("No report has been loaded.");
        foreach (var table in Dictionary.Connections.SelectMany(c => c.Load(name => Parameters.Find(p => p.Name == name)?.Value)))
            _data[table.TableName] = table;
        var pages = new List<string[]>();
        foreach (var page in _template.Elements("ReportPage"))
        {
            var lines = new List<string>();
            Fill(page, lines, null, null);
            // Each report page starts a new sheet; a long one runs on over as many sheets as it needs.
            pages.AddRange(lines.Count == 0 ? [[]] : lines.Chunk(ExportBase.LinesPerPage));
        }
        _pages = pages.Count > 0 ? pages : throw new InvalidOperationException("The report has no page.");
    }

    /// <summary>Adds the lines of every text object below the element; a data band repeats its content per row.</summary>
    private void Fill(XElement element, List<string> lines, string? source, DataRow? row)
    {
        foreach (var child in element.Elements())
        {
            if (child.Name.LocalName == "DataBand")
            {
                var bandSource = (string?)child.Attribute("DataSource") ?? "";
                foreach (DataRow bandRow in Table(bandSource).Rows)
                    Fill(child, lines, bandSource, bandRow);
                continue;
            }

            if (child.Attribute("Text") is { } text)
                lines.AddRange(Expression().Replace(text.Value, m => Evaluate(m.Groups[1].Value, source, row)).Replace("\r", "").Split('\n'));
            Fill(child, lines, source, row);
        }
    }

    /// <summary>"Source.Field" reads the band's current row, or the first row outside its band; any other name is a parameter.</summary>
    private string Evaluate(string expression, string? source, DataRow? row)
    {
        var dot = expression.IndexOf('.');
        if (dot < 0)
            return Format((Parameters.Find(p => p.Name == expression) ?? throw new ArgumentException($"Unknown parameter '{expression}'.")).Value);

        var name = expression[..dot];
        var current = name == source ? row : Table(name).Rows.Cast<DataRow>().FirstOrDefault();
        return current == null ? "" : Format(current[expression[(dot + 1)..]]);
    }

    private DataTable Table(string name) =>
        _data.TryGetValue(name, out var table) ? table : throw new ArgumentException($"Unknown data source '{name}'.");

    private static string Format(object? value) => value switch
    {
        null or DBNull => "",
        DateTime date when date.TimeOfDay == TimeSpan.Zero => date.ToString("d", CultureInfo.CurrentCulture),
        IFormattable formattable => formattable.ToString(null, CultureInfo.CurrentCulture),
        _ => value.ToString() ?? ""
    };

    [GeneratedRegex(@"\[([^\[\]]+)\]")]
    private static partial Regex Expression();
}
