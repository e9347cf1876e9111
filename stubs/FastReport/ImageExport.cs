// Stand-in for FastReport's image export: draws the prepared pages as JPEG files through SkiaSharp.
using SkiaSharp;

namespace FastReport.Export.Image;

/// <summary>
/// Only Jpeg exists here; FastReport's ImageExportFormat also offers Png, Bmp, Gif, Tiff and
/// Metafile.
/// </summary>
public enum ImageExportFormat
{
    Jpeg
}

public class ImageExport : ExportBase
{
    public ImageExportFormat ImageFormat { get; set; }
    public int JpegQuality { get; set; } = 90;
    /// <summary>Dots per inch.</summary>
    public int Resolution { get; set; } = 96;
    /// <summary>One file a page ("export.jpg", "export.2.jpg", …); otherwise the first page only.</summary>
    public bool HasMultipleFiles { get; set; }
    public List<string> GeneratedFiles { get; } = [];

    internal void Write(IReadOnlyList<string[]> pages, string fileName)
    {
        GeneratedFiles.Clear();
        var scale = Resolution / 72f;
        var typeface = FontFile != null ? SKTypeface.FromFile(FontFile) : SKTypeface.Default;
        using var font = new SKFont(typeface, FontSize * scale);
        using var paint = new SKPaint { Color = SKColors.Black, IsAntialias = true };
        for (var p = 0; p < (HasMultipleFiles ? pages.Count : 1); p++)
        {
            using var bitmap = new SKBitmap((int)(Width * scale), (int)(Height * scale));
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.White);
                for (var i = 0; i < pages[p].Length; i++)
                    canvas.DrawText(pages[p][i], Margin * scale, (Margin + (i + 1) * LineHeight) * scale, font, paint);
            }

            var file = p == 0 ? fileName : Path.ChangeExtension(fileName, $".{p + 1}{Path.GetExtension(fileName)}");
            using (var stream = File.Create(file))
                bitmap.Encode(stream, SKEncodedImageFormat.Jpeg, JpegQuality);
            GeneratedFiles.Add(file);
        }
    }
}
