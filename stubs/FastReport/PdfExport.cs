// Stand-in for FastReport's PDF export: writes the prepared pages as a PDF through PDFsharp.
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace FastReport.Export.Pdf;

public class PDFExport : ExportBase
{
    internal void Write(IReadOnlyList<string[]> pages, Stream stream)
    {
        using var document = new PdfDocument();
        var font = new XFont("Arial", FontSize);
        foreach (var lines in pages)
        {
            using var gfx = XGraphics.FromPdfPage(document.AddPage());
            for (var i = 0; i < lines.Length; i++)
                gfx.DrawString(lines[i], font, XBrushes.Black, Margin, Margin + (i + 1) * LineHeight);
        }

        document.Save(stream, false);
    }
}
