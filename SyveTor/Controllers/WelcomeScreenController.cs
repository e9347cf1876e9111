/*
 * Serves pending welcome-screen events to bearer clients in the Api role. A GET with a lead time
 * first checks that the WelcomeScreen module is licensed. It then asks WelcomeScreenService for
 * the events within that lead time and wraps them in an ApiResponse tagged with a schema name and
 * version. Responses may be cached for 60 seconds, varying by the Authorization header so that
 * different tokens get separate entries.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using SyveTor.License;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects.Wesual;

namespace SyveTor.Controllers;

[Route("api/wesual/")]
[ApiController]
[Authorize(AuthenticationSchemes = "Bearer", Roles = "Api")]
[ResponseCache(VaryByHeader="Authorization", Duration = 60)]
public class WelcomeScreenController : ApiControllerBase
{
    private readonly WelcomeScreenService _welcomeScreenService;
    private readonly ILogger<WelcomeScreenController> _logger;
    private readonly LicenseService _licenseService;
        
    public WelcomeScreenController(WelcomeScreenService welcomeScreenService, ILogger<WelcomeScreenController> logger, LicenseService licenseService)
    {
        _welcomeScreenService = welcomeScreenService;
        _logger = logger;
        _licenseService = licenseService;
    }

    [HttpGet("{time:int}")]
    public async Task<ActionResult<ApiResponse<WesualEventsDto>>> Get(CancellationToken ct, int time = 15)
    {
        // The license check sits outside the try, so an unlicensed module gets 405 with nothing
        // logged.
        if (!_licenseService.CheckModule(ApplicationModule.WelcomeScreen)) return StatusCode(StatusCodes.Status405MethodNotAllowed);

        try
        {
            var pendingEventsRequest = new WesualRequest {LeadTime = time};
            // MVC binds ct to request abortion, so a dropped client cancels the lookup; the
            // resulting exception is logged and mapped by the catch like any other.
            var pendingEvents = await _welcomeScreenService.GetPendingEvents(pendingEventsRequest, ct).ConfigureAwait(false);
            return Ok(new ApiResponse<WesualEventsDto>{ Schema = "wesual.smartentryvisit", SchemaVersion = 1, Data = pendingEvents});
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while requesting Wesual Api");
            return ExceptionResult(ex);
        }
    }
}
