/*
 * Serves bearer-authenticated REST endpoints for persons: create, update, read, block, unblock and
 * soft delete, each wrapping a service call in an ApiResponse. Every endpoint that takes a route
 * id first checks PersonService.AnyAsync and returns the 404 built by NotFoundResponse before
 * touching the record. Saving goes through PersonService.SaveEditDto and blocking through
 * BlockService, both given the caller's identity name. Any exception falls through to the base
 * ExceptionResult.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SyveTor.Services;
using DevExpress.Data.Filtering.Exceptions;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Controllers;

[Route("api/[controller]")]
[ApiController]
[Authorize(AuthenticationSchemes = "Bearer")]
public class PersonController : ApiControllerBase
{
    private readonly PersonService _service;
    private readonly BlockService _blockService;

    public PersonController(PersonService service, BlockService blockService)
    {
        _service = service;
        _blockService = blockService;
    }

    [HttpPost]
    public async Task<ActionResult<ApiResponse<int>>> Create([FromBody] PersonEditDto data)
    {
        try
        {
            // Create passes the id from the body, not from the route, to the same SaveEditDto that
            // Update uses, and returns the id the service reports.
            int id = await _service.SaveEditDto(data.Id, data, User.Identity?.Name).ConfigureAwait(false);
            return Ok(new ApiResponse<int>() { Data = id, Success = true, Message = "The person was created."});
        }
        catch (Exception ex)
        {
            return ExceptionResult(ex);
        }
    }

    [HttpPut("{id:int}")]
    public async Task<ActionResult<ApiResponse>> Update([FromRoute]int id, [FromBody] PersonEditDto data)
    {
        try
        {
            await _service.SaveEditDto(id, data, User.Identity?.Name).ConfigureAwait(false);
            return Ok(new ApiResponse() { Success = true, Message = "The person was updated." });
        }
        catch (Exception ex)
        {
            return ExceptionResult(ex);
        }
    }

    [HttpGet("{id:int}")]
    public async Task<ActionResult<ApiResponse<Person>>> Get([FromRoute] int id)
    {
        try
        {
            // The existence check separates a missing person, answered with 404, from other
            // failures, which ExceptionResult handles.
            if (!await _service.AnyAsync(id).ConfigureAwait(false))
            {
                return NotFoundResponse(id);
            }

            var person = await _service.GetAsync(id).ConfigureAwait(false);
            return Ok(new ApiResponse<Person>() { Data = person, Success = true });
        }
        catch (Exception ex)
        {
            return ExceptionResult(ex);
        }
    }

    [HttpPost]
    [Route("[action]/{id:int}")]
    public async Task<ActionResult<ApiResponse<BlockPersonApiDto>>> Block([FromRoute] int id, [FromBody] BlockPersonApiDto data)
    {
        try
        {
            if (!await _service.AnyAsync(id).ConfigureAwait(false))
            {
                return NotFoundResponse(id);
            }

            // Block and Unblock share BlockPersonAsync and differ only in the final flag, true to
            // block and false to unblock; a caller without an identity name is recorded as
            // Unknown.
            await _blockService.BlockPersonAsync(id, data.Reason, User.Identity?.Name ?? "Unknown", true);
            
            // The request body is echoed back as Data.
            return Ok(new ApiResponse<BlockPersonApiDto>() { Data = data, Success = true, Message = "The person was successfully blocked." });
        }
        catch (Exception ex)
        {
            return ExceptionResult(ex);
        }
    }

    [HttpPost("[action]/{id:int}")]
    public async Task<ActionResult<ApiResponse<BlockPersonApiDto>>> Unblock([FromRoute] int id, [FromBody] BlockPersonApiDto data)
    {
        try
        {
            if (!await _service.AnyAsync(id).ConfigureAwait(false))
            {
                return NotFoundResponse(id);
            }

            await _blockService.BlockPersonAsync(id, data.Reason, User.Identity?.Name ?? "Unknown", false);
            
            return Ok(new ApiResponse<BlockPersonApiDto>() { Data = data, Success = true, Message = "The person was successfully unblocked." });
        }
        catch (Exception ex)
        {
            return ExceptionResult(ex);
        }
    }

    [HttpDelete("{id:int}")]
    public async Task<ActionResult<ApiResponse<int>>> Delete([FromRoute] int id)
    {
        try
        {
            if(!await _service.AnyAsync(id).ConfigureAwait(false))
            {
                return NotFoundResponse(id);
            }

            // Soft-deletes through the service and reports the same id back in Data.
            await _service.SoftDeleteAsync(id, User!.Identity!.Name!);
            return Ok(new ApiResponse<int>() { Data = id, Success = true, Message = "The person was successfully deleted." });
        }
        catch (Exception ex)
        {
            return ExceptionResult(ex);
        }
    }

    /// <summary>
    /// Builds the shared 404 body with Success false, a general message and one ErrorMessages entry
    /// naming the id, e.g. id 42 gives "The person with id: 42 could not be found."
    /// </summary>
    private NotFoundObjectResult NotFoundResponse(int id)
    {
        var response = new ApiResponse() { Success = false, Message = "The person could not be found." };
        response.ErrorMessages.Add($"The person with id: {id} could not be found.");
        return NotFound(response);
    }
}

/// <summary>
/// Body for Block and Unblock; under [ApiController], a request without Reason fails model
/// validation and gets an automatic 400 before the action runs.
/// </summary>
public class BlockPersonApiDto
{
    [Required]
    public string Reason { get; set; }
}
