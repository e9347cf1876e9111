/*
 * Reads a PDF's text for assertions using PdfSharp. Each page's content stream is parsed, and
 * Strings walks operators and sequences recursively to collect every string operand. All strings
 * found are joined with newlines.
 */
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;

namespace SyveTor.Tests.Reports;

internal static class Pdf
{
    /// <summary>The text of a PDF's pages: the strings its content streams show.</summary>
    public static string Text(string file)
    {
        using var document = PdfReader.Open(file, PdfDocumentOpenMode.Import);
        return string.Join("\n", document.Pages.Cast<PdfPage>().SelectMany(p => Strings(ContentReader.ReadContent(p))));

        static IEnumerable<string> Strings(CObject o) => o switch
        {
            CString s => [s.Value],
            COperator op => op.Operands.SelectMany(Strings),
            CSequence sequence => sequence.SelectMany(Strings),
            _ => []
        };
    }
}
