using System.ComponentModel.DataAnnotations;

// In the Entities namespace beside ApiTokenCreateDto: its callers (TokenController,
// ApiTokenService) import only that one.
namespace SyveTor.Shared.Entities;

/// <summary>
/// Request body of POST api/token: an admin's credentials and the name of the new token.
/// </summary>
public class GenerateTokenApiDto
{
    [Required]
    public string UserName { get; set; } = "";

    [Required]
    public string Password { get; set; } = "";

    [Required]
    [MaxLength(20)]
    public string TokenName { get; set; } = "";
}
