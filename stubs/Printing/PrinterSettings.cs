// Stand-in for System.Drawing.Printing.PrinterSettings (Windows only): the installed printers are the names in the
// environment variable SYVETOR_PRINTERS (";"-separated, the first is the default); a job sent to one is written as a
// PDF to SYVETOR_PRINT_OUT/<printer>/ (default <temp>/syvetor-print).
namespace System.Drawing.Printing;

public class PrinterSettings
{
    public static IReadOnlyList<string> InstalledPrinters =>
        (Environment.GetEnvironmentVariable("SYVETOR_PRINTERS") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    public string PrinterName { get; set; } = InstalledPrinters.FirstOrDefault() ?? "";

    /// <summary>Writes the job to the printer's folder and returns the file; an unknown printer throws.</summary>
    internal string Print(string documentName, byte[] pdf)
    {
        if (!InstalledPrinters.Contains(PrinterName))
            throw new InvalidOperationException($"The printer '{PrinterName}' is not installed.");
        var outDir = Environment.GetEnvironmentVariable("SYVETOR_PRINT_OUT");
        var dir = Path.Combine(string.IsNullOrWhiteSpace(outDir) ? Path.Combine(Path.GetTempPath(), "syvetor-print") : outDir,
            string.Join("_", PrinterName.Split(Path.GetInvalidFileNameChars())));
        Directory.CreateDirectory(dir);
        var file = Path.Combine(dir, $"{DateTime.Now:yyMMdd_HHmmss_fff}_{documentName}.pdf");
        File.WriteAllBytes(file, pdf);
        return file;
    }
}
