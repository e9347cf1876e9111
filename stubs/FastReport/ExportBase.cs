// Stand-in for FastReport.Export: the page layout the exports share (A4 in points, one text line a row) and the font,
// DejaVu Sans where the system has it (PDFsharp falls back to it when its platform resolver finds no font).
using PdfSharp.Fonts;

namespace FastReport.Export;

public abstract class ExportBase
{
    internal const float Width = 595, Height = 842, Margin = 40, LineHeight = 14, FontSize = 10;
    internal const int LinesPerPage = (int)((Height - 2 * Margin) / LineHeight);

    internal static readonly string? FontFile = new[]
    {
        "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf",
        "/usr/share/fonts/TTF/DejaVuSans.ttf"
    }.FirstOrDefault(File.Exists);

    static ExportBase()
    {
        if (FontFile != null)
            GlobalFontSettings.FallbackFontResolver = new FileFontResolver(File.ReadAllBytes(FontFile));
    }

    private sealed class FileFontResolver(byte[] face) : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) => new("report-font");
        public byte[] GetFont(string faceName) => face;
    }
}
