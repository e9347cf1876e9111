/*
 * Issues tokens: a POSTed GenerateTokenApiDto is passed to ApiTokenService.BuildTokenAsync, and
 * the resulting string is returned as Data in an ApiResponse, with any failure mapped by
 * ExceptionResult. The controller carries no Authorize attribute of its own.
 */
using Microsoft.AspNetCore.Mvc;
using SyveTor.Services;
using SyveTor.Shared.Entities;

namespace SyveTor.Controllers;

[Route("api/[controller]")]
[ApiController]
public class TokenController : ApiControllerBase
{
    private readonly ApiTokenService _tokenService;
        
    public TokenController(ApiTokenService tokenService)
    {
        _tokenService = tokenService;
    }

    [HttpPost]
    public async Task<ActionResult<ApiResponse<string>>> GenerateToken([FromBody] GenerateTokenApiDto data)
    {
        try
        {
            var token = await _tokenService.BuildTokenAsync(data).ConfigureAwait(false);
                
            return Ok(new ApiResponse<string> { Data = token, Success = true, Message = "The token was successfully created." });
        }
        catch (Exception ex)
        {
            return ExceptionResult(ex);
        }
    }
}
