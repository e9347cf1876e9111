/*
 * Stored API token with a short name, the token text, an active flag and timestamps for creation
 * and last use.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.Entities;

public class ApiToken : Entity
{
    [Required]
    [MaxLength(20)]
    public string Name { get; set; } = "";

    [Required]
    [MaxLength(1024)]
    public string Token { get; set; } = "";

    [Required]
    public bool IsActive { get; set; } = true;

    [Required]
    public DateTime CreateDate { get; set; } = DateTime.Now;

    /// <summary>
    /// Null until a use is recorded.
    /// </summary>
    public DateTime? UseDate { get; set; }
}
