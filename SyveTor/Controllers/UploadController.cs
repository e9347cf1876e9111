/*
 * Accepts cookie-authenticated file uploads and writes them to disk. The license endpoint
 * overwrites the file at the LicenseService path and then has the service reload it. The CSV, PDF
 * and FRX endpoints each check the extension, create a per-user folder under
 * DocumentService.UploadsDir and save the file under its client name, replacing any file with the
 * same name. The video endpoint stores numbered chunks and, on the last chunk, joins them into the
 * final file. Each path built from client input is checked with IsWithinDirectory before writing.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SyveTor.Services;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace SyveTor.Controllers;

[Route("api/[controller]")]
[ApiController]
[Authorize(AuthenticationSchemes = "Identity.Application")]
public class UploadController : ControllerBase
{
    /// <summary>
    /// Client-supplied JSON describing one chunk; it is read with default JsonSerializer options,
    /// so the keys must match the property names exactly, including case.
    /// </summary>
    public class ChunkMetadata
    {
        public int Index { get; set; }
        public int TotalCount { get; set; }
        public int FileSize { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public string FileGuid { get; set; }
    }

    private readonly HttpContextService _contextService;
    private readonly LicenseService _licenseService;
    private readonly ILogger _logger;

    public UploadController(HttpContextService contextService, LicenseService licenseService, ILogger<UploadController> logger)
    {
        _contextService = contextService;
        _licenseService = licenseService;
        _logger = logger;
    }

    [HttpPost("[action]")]
    public IActionResult License(IFormFile file)
    {
        try
        {
            // UpdateLicense runs only after the using block has closed the stream, so the whole
            // upload is on disk when the license is reloaded.
            using(var output = System.IO.File.Create(_licenseService.GetLicensePath()))
            {
                file.CopyTo(output);
            }

            _licenseService.UpdateLicense();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while uploading a license file.");
            return new BadRequestResult();
        }
            
        return new EmptyResult();
    }

    [HttpPost("csvfile")]
    public ActionResult UploadCsvFile(IFormFile file)
    {
        try
        {
            // Only the extension of the lowercased name is compared, so "Data.CSV" is accepted as
            // ".csv" while the file keeps its original casing on disk.
            var ext = Path.GetExtension(file.FileName.ToLower());
            if (ext != ".csv") return BadRequest();

            var userId = _contextService.GetCurrentUserId();
            if (string.IsNullOrWhiteSpace(userId)) return BadRequest();

            var fileDir = Path.Combine(DocumentService.UploadsDir, userId);
            if (!Directory.Exists(fileDir))
            {
                Directory.CreateDirectory(fileDir);
            }

            var filePath = Path.Combine(fileDir, file.FileName);
            // Rejects names that resolve outside the user folder, such as "../other/a.csv", and
            // rooted names, which Path.Combine returns unchanged.
            if (!IsWithinDirectory(fileDir, filePath)) return BadRequest();
            using (var output = System.IO.File.Create(filePath))
            {
                file.CopyTo(output);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while uploading a CSV file.");
            // CSV failures answer 500 through Problem, while the PDF endpoint answers 400 and the
            // FRX and video endpoints answer 400 with the exception message.
            return Problem();
        }

        return Ok();
    }

    [HttpPost("pdffile")]
    public ActionResult UploadPdfFile(IFormFile file)
    {
        try
        {
            var ext = Path.GetExtension(file.FileName.ToLower());
            if (ext != ".pdf") return BadRequest();

            var userId = _contextService.GetCurrentUserId();
            if (string.IsNullOrWhiteSpace(userId)) return BadRequest();

            var fileDir = Path.Combine(DocumentService.UploadsDir, userId);
            if (!Directory.Exists(fileDir))
            {
                Directory.CreateDirectory(fileDir);
            }

            var filePath = Path.Combine(fileDir, file.FileName);
            if (!IsWithinDirectory(fileDir, filePath)) return BadRequest();
            using (var output = System.IO.File.Create(filePath))
            {
                file.CopyTo(output);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while uploading an PDF file.");
            return new BadRequestResult();
        }

        return Ok();
    }

    [HttpPost("frxfile")]
    public ActionResult UploadFrxFile(IFormFile file)
    {
        try
        {
            var ext = Path.GetExtension(file.FileName.ToLower());
            if (ext != ".frx") return BadRequest("The uploaded file, could not be found on the server.");

            var userId = _contextService.GetCurrentUserId();
            if (string.IsNullOrWhiteSpace(userId)) return BadRequest("The user could not be found.");

            var fileDir = Path.Combine(DocumentService.UploadsDir, userId);
            if (!Directory.Exists(fileDir))
            {
                Directory.CreateDirectory(fileDir);
            }

            var filePath = Path.Combine(fileDir, file.FileName);
            if (!IsWithinDirectory(fileDir, filePath)) return BadRequest("The file name is invalid.");
            using (var output = System.IO.File.Create(filePath))
            {
                file.CopyTo(output);
            }
        }
        catch(Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while uploading a FRX file.");
            return BadRequest(ex.Message);
        }

        return Ok();
    }

    [HttpPost("videofile")]
    public ActionResult UploadVideoFile(IFormFile file, [FromForm] string chunkMetadata)
    {
        try
        {
            // The user id is not checked here; a null id makes Path.Combine throw, and the catch
            // turns that into 400.
            var fileDir = Path.Combine(DocumentService.UploadsDir, _contextService.GetCurrentUserId());
            if (!Directory.Exists(fileDir))
            {
                Directory.CreateDirectory(fileDir);
            }

            var metaData = JsonSerializer.Deserialize<ChunkMetadata>(chunkMetadata);
            // Each chunk is stored as "{FileGuid}_{Index}", e.g. the third chunk of upload "abc"
            // becomes "abc_2".
            var tempFileName = $"{metaData.FileGuid}_{metaData.Index}";
            var tempFilePath = Path.Combine(fileDir, tempFileName);
            if (!IsWithinDirectory(fileDir, tempFilePath)) return BadRequest();
            using (var output = new FileStream(tempFilePath, FileMode.Create))
            {
                file.CopyTo(output);
            }

            // Assembly starts on the chunk with Index TotalCount - 1. For TotalCount 3 that is
            // index 2, and chunks 0, 1 and 2 are appended in that order. Each earlier chunk must
            // already be on disk, or opening it throws and the request gets 400.
            if (metaData.Index == (metaData.TotalCount - 1))
            {
                var finalPath = Path.Combine(fileDir, metaData.FileName);
                if (!IsWithinDirectory(fileDir, finalPath)) return BadRequest();
                using (var output = new FileStream(finalPath, FileMode.Create))
                {
                    for (int i = 0; i < metaData.TotalCount; i++)
                    {
                        var inputPath = Path.Combine(fileDir, $"{metaData.FileGuid}_{i}");
                        using (var input = new FileStream(inputPath, FileMode.Open))
                        {
                            input.CopyTo(output);
                        }
                        // Each chunk file is deleted right after it has been copied into the final
                        // file.
                        System.IO.File.Delete(inputPath);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while uploading a MP4 file.");
            return BadRequest(ex.Message);
        }

        return Ok();
    }

    private static bool IsWithinDirectory(string directory, string path)
    {
        // A trailing separator is forced onto the base so that a sibling such as "uploads/u10"
        // does not pass as inside "uploads/u1". Both sides are normalized with GetFullPath and
        // compared ordinally.
        var baseDir = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.Ordinal);
    }
}
