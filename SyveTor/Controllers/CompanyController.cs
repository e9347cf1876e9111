/*
 * Handles company records under api/Company for Bearer-authenticated callers. Create, update and
 * read go through CompanyService's edit-DTO methods, blocking and unblocking go through
 * BlockService, and delete is a soft delete. Block, Unblock and Delete first check the id with
 * AnyAsync and answer 404 with a fixed message when it is absent. Other failures are mapped by the
 * base class's ExceptionResult into 404 for missing entities or 400 otherwise.
 */
using SyveTor.Services;
using SyveTor.Shared.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Controllers;

[Route("api/[controller]")]
[ApiController]
[Authorize(AuthenticationSchemes = "Bearer")]
public class CompanyController : ApiControllerBase
{
    private readonly CompanyService _service;
    private readonly BlockService _blockService;

    public CompanyController(CompanyService service, BlockService blockService)
    {
        _service = service;
        this._blockService = blockService;
    }

    [HttpPost]
    public async Task<ActionResult<ApiResponse<int>>> Create([FromBody] Shared.TransferObjects.EditCompanyDto data)
    {
        try
        {
            // The body's own Id is passed as the target id, and the editor name is a fixed text
            // rather than the caller's identity.
            var id = await _service.SaveEditDto(data.Id, data, "Unkonwn User");

            return Ok(new ApiResponse<int>()
            {
                Data = id,
                Success = true,
                Message = "The company was successfully created."
            });
        }
        catch (Exception exception)
        {
            return ExceptionResult(exception);
        }
    }

    [HttpPut("{id:int}")]
    public async Task<ActionResult<ApiResponse>> Update([FromRoute]int id, [FromBody] Shared.TransferObjects.EditCompanyDto data)
    {
        try
        {
            // The update targets the route id.
            data.Id = id;
            await _service.SaveEditDto(id, data, "Unkonwn User");

            return Ok(new ApiResponse()
            {
                Success = true,
                Message = "The company was successfully updated."
            });
        }
        catch (Exception exception)
        {
            return ExceptionResult(exception);
        }
    }
    
    [HttpGet("{id:int}")]
    public async Task<ActionResult<ApiResponse<Shared.TransferObjects.EditCompanyDto>>> Get([FromRoute]int id)
    {
        try
        {
            var data = await _service.CreateEditDto(id);

            return Ok(new ApiResponse<Shared.TransferObjects.EditCompanyDto>()
            {
                Data = data,
                Success = true
            });
        }
        catch (Exception exception)
        {
            return ExceptionResult(exception);
        }
    }

    /// <summary>
    /// Routed as POST api/Company/Block/{id}. The body's Reason is required by its attribute and is
    /// passed along with the caller's name, which is null when the request has no identity.
    /// </summary>
    [HttpPost("[action]/{id:int}")]
    public async Task<ActionResult<ApiResponse<BlockCompanyApiDto>>> Block([FromRoute]int id, [FromBody]BlockCompanyApiDto data)
    {
        try
        {
            if (!await _service.AnyAsync(id))
                return NotFoundResponse(id);

            var name = User.Identity?.Name;
            await _blockService.BlockCompanyAsync(id, data.Reason, name, true);

            return Ok(new ApiResponse<BlockCompanyApiDto>()
            {
                Data = data,
                Success = true,
                Message = "The company was successfully blocked."
            });
        }
        catch (Exception exception)
        {
            return ExceptionResult(exception);
        }
    }
    
    /// <summary>
    /// Calls the same BlockService method as Block, with false as the last argument, and also
    /// requires a Reason in the body.
    /// </summary>
    [HttpPost("[action]/{id:int}")]
    public async Task<ActionResult<ApiResponse<BlockCompanyApiDto>>> Unblock([FromRoute]int id, [FromBody]BlockCompanyApiDto data)
    {
        try
        {
            if (!await _service.AnyAsync(id))
                return NotFoundResponse(id);
            
            var name = User.Identity?.Name;
            await _blockService.BlockCompanyAsync(id, data.Reason, name, false);

            return Ok(new ApiResponse<BlockCompanyApiDto>()
            {
                Data = data,
                Success = true,
                Message = "The company was successfully unblocked."
            });
        }
        catch (Exception exception)
        {
            return ExceptionResult(exception);
        }
    }
    
    [HttpDelete("{id:int}")]
    public async Task<ActionResult<ApiResponse<int>>> Delete([FromRoute]int id)
    {
        try
        {
            // The existence check runs first, so an unknown id answers 404 through
            // NotFoundResponse before any delete is attempted; on success the response echoes the
            // id.
            if (!await _service.AnyAsync(id))
                return NotFoundResponse(id);

            await _service.SoftDeleteAsync(id, User.Identity.Name);

            return Ok(new ApiResponse<int>()
            {
                Data = id,
                Success = true,
                Message = "The company was successfully deleted."
            });
        }
        catch (Exception exception)
        {
            return ExceptionResult(exception);
        }
    }

    /// <summary>
    /// Builds the 404 body shared by Block, Unblock and Delete: a general Message plus one
    /// ErrorMessages entry naming the id, e.g. 'The company with id: 7 could not be found.'
    /// </summary>
    private NotFoundObjectResult NotFoundResponse(int id)
    {
        var response = new ApiResponse()
        {
            Success = false,
            Message = "The company could not be found."
        };
        response.ErrorMessages.Add($"The company with id: {id} could not be found.");
        return NotFound(response);
    }
}

/// <summary>
/// Request body for both Block and Unblock.
/// </summary>
public class BlockCompanyApiDto
{
    [Required]
    public string Reason { get; set; }
}
