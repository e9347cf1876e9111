/*
 * Sends content to the browser as a file download through JS interop. Text is encoded as UTF-8,
 * files are read from disk, and streams are read from their current position. Every path ends in
 * InvokeDownload, which passes the bytes Base64-encoded to the "saveAsFile" JavaScript function.
 */
using Microsoft.JSInterop;

using System.Text;

namespace SyveTor.Services;

public class FileDownloadService(IJSRuntime jsRuntime, ILogger<FileDownloadService> logger)
{
    private readonly IJSRuntime _jsRuntime = jsRuntime;
    private readonly ILogger<FileDownloadService> _logger = logger;

    /// <summary>
    /// Download des angegebenen Inhalts als Datei.
    /// </summary>
    /// <param name="content">Inhalt der Datei.</param>
    /// <param name="fileName">Dateiname.</param>
    public async Task DownloadFile(string content, string fileName)
    {
        byte[] data = Encoding.UTF8.GetBytes(content);
        await InvokeDownload(data, fileName);
    }

    public async Task DownloadFileFromPath(string filePath)
    {
        // FileShare.ReadWrite lets a file that another process is still writing be opened; the
        // stream is disposed after the download call finishes.
        await using var fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

        await DownloadFile(fileStream, Path.GetFileName(filePath));
    }

    public Task DownloadFile(Stream content, string fileName)
    {
        // Reads only the rest of the stream, so it needs a seekable stream: Length 10 at Position
        // 4 gives a 6-byte file.
        byte[] data = new byte[content.Length - content.Position];
        content.ReadExactly(data);
        return InvokeDownload(data, fileName);
    }

    private async Task InvokeDownload(byte[] data, string fileName)
    {
        _logger.LogInformation("Invoke download of file '{FileName}', lenght: {Length} bytes", fileName, data.Length);
        await _jsRuntime.InvokeAsync<object>("saveAsFile", fileName, Convert.ToBase64String(data));
    }
}
