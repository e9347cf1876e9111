/*
 * Input model for editing an API token's name and active state. It has no token field, so CopyTo
 * cannot change the stored token.
 */
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.Entities;

public class ApiTokenEditDto
{
    public int Id { get; set; }

    [Required]
    [MaxLength(20)]
    public string Name { get; set; } = "";

    [Required]
    public bool IsActive { get; set; } = true;

    public static void CopyTo(ApiTokenEditDto source, ApiToken target)
    {
        // Also overwrites the target's Id, so the caller must pass the matching entity.
        target.Id = source.Id;
        target.Name = source.Name;
        target.IsActive = source.IsActive;
    }
}
