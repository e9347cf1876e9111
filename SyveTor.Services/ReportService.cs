/*
 * Loads FastReport .frx templates from fixed folders under the application data path, fills in
 * their parameters, and either exports them as PDF or sends them to a printer. InitReport is the
 * shared entry point: it loads a file, sets ID and ID2 to 0 and replaces the first data
 * connection's string with the configured one. GenerateReportInternal applies the caller's
 * parameters and returns the PDF in memory. SaveReportInternal writes that PDF to the server temp
 * folder and returns a client-side path to it. Print jobs get their layout file name from
 * PrintLayoutService and always load it from the badge folder.
 */
using FastReport;
using FastReport.Data;
using FastReport.Export.Pdf;

using Microsoft.Extensions.Configuration;

using SyveTor.Data.Helpers;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Services;

public class ReportService
{
    private static readonly string DataPath = AppHelpers.GetDataPath(false);

    // Report file locations
    private static readonly string CommonReportPath = Path.Combine(DataPath, "Files", "Reports", "Common");
    private static readonly string InvitationReportPath = Path.Combine(DataPath, "Files", "Reports", "Invite");
    private static readonly string BadgesReportPath = Path.Combine(DataPath, "Files", "Reports", "Badges");
    private static readonly string InternalReportPath = Path.Combine(DataPath, "Files", "Reports", "Internal");

    private readonly IConfiguration _configuration;
    private readonly PrintLayoutService _layoutService;

    // Dictionary with all report file locations because some reports differ in location based on their usage
    private static readonly IDictionary<ReportType, string> ReportLocations = new Dictionary<ReportType, string>
    {
        { ReportType.Common, CommonReportPath },
        { ReportType.Badge, BadgesReportPath },
        { ReportType.Internal, InternalReportPath },
        { ReportType.Invite, InvitationReportPath }
    };

    public ReportService(IConfiguration configuration, PrintLayoutService layoutService)
    {
        _configuration = configuration;
        _layoutService = layoutService;
    }

    public string SaveReport(string reportFileName, IEnumerable<ReportParam> reportParams, ReportType reportType = ReportType.Common)
    {
        // A ReportType with no entry in ReportLocations makes the dictionary indexer throw
        // KeyNotFoundException.
        var reportFile = Path.Combine(ReportLocations[reportType], reportFileName);
        return SaveReportInternal(reportFile, reportParams);
    }

    public MemoryStream GenerateReport(string reportFileName, IEnumerable<ReportParam> reportParams)
    {
        // Unlike SaveReport, this always reads from the Common folder.
        var reportFile = Path.Combine(CommonReportPath, reportFileName);
        return GenerateReportInternal(reportFile, reportParams);
    }

    public MemoryStream GenerateInvitation(int inviteId)
    {
        var defaultFile = Path.Combine(InvitationReportPath, "default_invitation.frx");
        var customFile = Path.Combine(InvitationReportPath, "custom_invitation.frx");
        // A custom_invitation.frx in the invite folder takes precedence over the default template.
        // The invite id is passed as the ID parameter.
        var reportFile = File.Exists(customFile) 
            ? customFile
            : defaultFile;

        return GenerateReportInternal(reportFile, [new ReportParam("ID", inviteId)]);
    }
    
    public async Task PrintReport(PrintJobDto job, CancellationToken ct = default)
    {
        var layoutFileName = await _layoutService.GetFileNameAsync(job.LayoutId, ct);
        PrintReport(job.PrinterName, job.SourceId, layoutFileName);
    }

    private string SaveReportInternal(string reportFile, IEnumerable<ReportParam> reportParams)
    {
        // The PDF name is the template name without extension, followed by a yyMMdd_HHmmss
        // timestamp and .pdf. FileMode.Create below replaces any existing file with that name.
        var fileName = Path.GetFileNameWithoutExtension(reportFile) + DateTime.Now.ToString("yyMMdd_HHmmss") + ".pdf";
        var outFilePath = Path.Combine(AppHelpers.ServerTempPath, fileName);
        if (!Directory.Exists(AppHelpers.ServerTempPath))
        {
            Directory.CreateDirectory(AppHelpers.ServerTempPath);
        }

        using var exportStream = GenerateReportInternal(reportFile, reportParams);
        using var fs = new FileStream(outFilePath, FileMode.Create);
        exportStream.WriteTo(fs);
        fs.Flush(true);

        // The file is written under ServerTempPath, but the returned path combines ClientTempPath
        // with the same file name.
        return Path.Combine(AppHelpers.ClientTempPath, fileName);
    }

    private Report InitReport(string fileName)
    {
        var report = new Report();
        report.Load(fileName);
        // ID and ID2 are set to 0 on every load, so templates that use them always have a value.
        // Caller parameters applied later overwrite these defaults.
        report.SetParameterValue("ID", 0);
        // Vermittler Id muss nur in Einzelfällen übergeben werden, Standard ist 0
        report.SetParameterValue("ID2", 0);

        var connectionString = ConnectionStringHelper.GetConnectionString(_configuration);
        // Only the first connection is replaced. A blank configured string, or a template without
        // connections, keeps whatever the template holds.
        if (!string.IsNullOrWhiteSpace(connectionString) && report.Dictionary.Connections.Count > 0)
        {
            report.Dictionary.Connections[0].ConnectionString = connectionString;
        }

        return report;
    }

    private MemoryStream GenerateReportInternal(string reportFile, IEnumerable<ReportParam> reportParams)
    {
        if (!File.Exists(reportFile))
        {
            throw new ServiceException($"Reportfile {reportFile} dosen´t exist.");
        }

        // The report is disposed when the method ends. The PDF lives in a separate MemoryStream
        // that passes to the caller.
        using var report = InitReport(reportFile);
        foreach (var reportParam in reportParams)
        {
            report.SetParameterValue(reportParam.Name, reportParam.Value);
        }

        var outputStream = new MemoryStream();
        // When preparation fails, an ArgumentException with no message is thrown.
        if (!report.Prepare())
        {
            throw new ArgumentException();
        }

        var pdfSettings = new PDFExport();
        report.Export(pdfSettings, outputStream);
        // Rewinds the stream so callers read the PDF from the start.
        outputStream.Position = 0;

        return outputStream; // PDF as memory stream
    }

    private void PrintReport(string printerName, int sourceId, string reportFile)
    {
        if (string.IsNullOrEmpty(reportFile))
        {
            throw new InvalidDataException("Dem Druckjob wurde kein Drucklayout zugewiesen.");
        }

        if (string.IsNullOrEmpty(printerName))
        {
            throw new InvalidDataException("Dem Druckjob wurde kein Drucker zugewiesen.");
        }

        // Layout file names are always resolved against the Badges folder, whatever the report
        // type.
        var file = Path.Combine(BadgesReportPath, reportFile);
        using var report = InitReport(file);
        report.SetParameterValue("ID", sourceId);
        report.PrintSettings.Printer = printerName;
        // Printing runs without a print dialog, sending the job straight to the named printer.
        report.PrintSettings.ShowDialog = false;
        report.Print();
    }

    public IList<ReportDto> GetReports()
    {
        IList<ReportDto> reports = new List<ReportDto>();
        // Each template is fully loaded through InitReport only to read its info and parameters.
        // Templates without a report name are left out of the list.
        var files = Directory.GetFiles(CommonReportPath, "*.frx");
        foreach (var f in files)
        {
            using var report = InitReport(f);
            var reportInfo = report.Report.ReportInfo;
            if (string.IsNullOrEmpty(reportInfo.Name))
            {
                continue;
            }

            var dto = GetReportDto(report, reportInfo);
            reports.Add(dto);
        }

        return reports;
    }

    private static ReportDto GetReportDto(Report report, ReportInfo reportInfo)
    {
        var dto = new ReportDto
        {
            Name = reportInfo.Name,
            FileName = Path.GetFileName(report.FileName),
            Description = reportInfo.Description,
            Params = new List<ReportParam>()
        };

        foreach (Parameter reportParam in report.Parameters)
        {
            AddReportParameter(reportParam, dto);
        }

        return dto;
    }

    private static void AddReportParameter(Parameter parameter, ReportDto report)
    {
        // ID, ID2 and parameters whose names start with an underscore are not offered as user
        // parameters.
        if (parameter.Name is "ID" or "ID2" || parameter.Name.StartsWith("_"))
        {
            return;
        }

        object? defaultValue = null;
        if (parameter.DataType == typeof(DateTime))
        {
            // Date parameters whose name contains "von" (ignoring case) default to the first day
            // of the previous month; all other date parameters default to its last day. If today
            // is in March, that gives the first and the last of February.
            defaultValue = parameter.Name.Contains("von", StringComparison.CurrentCultureIgnoreCase)
                ? DateTimeHelper.FirstDayOfMonth(DateTime.Today.AddMonths(-1))
                : DateTimeHelper.LastDayOfMonth(DateTime.Today.AddMonths(-1));
        }
        else if (parameter.DataType == typeof(string))
        {
            defaultValue = string.Empty;
        }
        else if (parameter.DataType == typeof(bool))
        {
            defaultValue = false;
        }
        else if (parameter.DataType == typeof(int))
        {
            defaultValue = 0;
        }

        // Types not listed above are added with a null default.
        report.Params.Add(new ReportParam(parameter.Name, defaultValue));
    }
}
