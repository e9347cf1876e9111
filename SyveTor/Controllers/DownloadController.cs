/*
 * Streams a file from the Files folder under the application's data path to an authenticated
 * caller, refusing any name that resolves outside that folder.
 */
using System.IO;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SyveTor.Shared.Helpers;

namespace SyveTor.Controllers;

[Route("api/[controller]")]
[ApiController]
[Authorize]
public class DownloadController : Controller
{
    [HttpGet("[action]")]
    public IActionResult DownloadFile(string fileName)
    {
        var basePath = Path.GetFullPath(Path.Combine(AppHelpers.GetDataPath(false), "Files"));
        // GetFullPath collapses '..' segments, and an absolute fileName replaces the base in
        // Combine, so either kind of escape fails the prefix test below and answers 404.
        var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
        // A trailing separator is appended so that a sibling folder such as "Files2" does not pass
        // the prefix test.
        var baseWithSeparator = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        if (!fullPath.StartsWith(baseWithSeparator, StringComparison.Ordinal))
        {
            return NotFound();
        }

        var fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return new FileStreamResult(fs, "text/plain")
        {
            FileDownloadName = fileName
        };
    }
}
