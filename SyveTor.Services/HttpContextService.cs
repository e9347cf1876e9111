using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace SyveTor.Services;

/// <summary>
/// Name and id of the user of the current HTTP request.
/// </summary>
public class HttpContextService
{
    private readonly IHttpContextAccessor _accessor;

    public HttpContextService(IHttpContextAccessor accessor)
    {
        _accessor = accessor;
    }

    public string GetCurrentUser() => _accessor.HttpContext?.User.Identity?.Name ?? "Unbekannt";

    public string GetCurrentUserId() => _accessor.HttpContext?.User.FindFirstValue(ClaimTypes.NameIdentifier) ?? string.Empty;
}
