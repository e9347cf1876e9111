/*
 * Exposes one bearer-authenticated POST endpoint that forwards an ExternalBookingDto to
 * PersonControlService.AddEntryAsync and answers with a success ApiResponse. Any exception the
 * service throws is turned into the response by the base class's ExceptionResult.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Controllers;

[Route("api/[controller]/")]
[ApiController]
[Authorize(AuthenticationSchemes = "Bearer")]
public class PersonControlController : ApiControllerBase
{
    private readonly PersonControlService _controlService;

    public PersonControlController(PersonControlService controlService)
    {
        _controlService = controlService;
    }

    [HttpPost]
    public async Task<ActionResult<ApiResponse>> CreateControlEntry(ExternalBookingDto controlParams)
    {
        try
        {
            await _controlService.AddEntryAsync(controlParams).ConfigureAwait(false);
            return Ok(new ApiResponse() { Success = true, Message = "Control entry successfully created." });
        }
        catch (Exception ex)
        {
            return ExceptionResult(ex);
        }
    }
}
