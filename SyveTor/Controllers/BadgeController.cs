/*
 * Serves badge data under api/Badge for Bearer-authenticated callers, delegating to BadgeService.
 * GET returns a page of badges, and POST creates one and returns its new id. Any exception from
 * the service is passed to the base class's ExceptionResult, which gives 404 for missing entities
 * and 400 otherwise.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Controllers;

[Route("api/[controller]")]
[ApiController]
[Authorize(AuthenticationSchemes = "Bearer")]
public class BadgeController : ApiControllerBase
{
    private readonly BadgeService _service;

    public BadgeController(BadgeService service)
    {
        _service = service;
    }

    /// <summary>
    /// skip and take come from the query string with defaults 0 and 10; for example,
    /// skip=20&amp;take=10 asks the service for the third page of ten.
    /// </summary>
    [HttpGet]
    public async Task<ActionResult<ApiResponse<List<Badge>>>> Get([FromQuery]int skip = 0, [FromQuery] int take = 10)
    {
        try
        {
            var list = await _service.LoadListAsync(skip, take);

            return Ok(new ApiResponse<List<Badge>>()
            {
                Data = list,
                Success = true,
                Message = "Found entries."
            });
        }
        catch (Exception exception)
        {
            return ExceptionResult(exception);
        }
    }

    [HttpPost]
    public async Task<ActionResult<ApiResponse<BadgeCreatedDto>>> Create(CreateBadgeDto badgeDto)
    {
        try
        {
            var id = await _service.CreateBadge(badgeDto);

            return Ok(new ApiResponse<BadgeCreatedDto>()
            {
                Data = new BadgeCreatedDto
                {
                    Id = id
                },
                Success = true,
                Message = "The badge was successfully created."
            });
        }
        catch (Exception exception)
        {
            return ExceptionResult(exception);
        }
    }

    public class BadgeCreatedDto
    {
        public int Id { get; set; }
    }
}
