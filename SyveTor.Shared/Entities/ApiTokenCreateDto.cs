/*
 * Input model for creating an API token; CopyTo moves its three fields onto an ApiToken entity.
 */
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.Entities;

public class ApiTokenCreateDto
{
    [Required]
    [MaxLength(20)]
    public string Name { get; set; } = "";

    [Required]
    [MaxLength(1024)]
    public string Token { get; set; } = "";

    [Required]
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Leaves the target's Id, CreateDate and UseDate untouched, so they keep whatever the entity
    /// already holds.
    /// </summary>
    public static void CopyTo(ApiTokenCreateDto source, ApiToken target)
    {
        target.Name = source.Name;
        target.Token = source.Token;
        target.IsActive = source.IsActive;
    }
}
