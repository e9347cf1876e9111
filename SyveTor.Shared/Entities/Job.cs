/*
 * Records a job with its status and type, creation and update times, and a source and a target,
 * each named by an entity string plus an id. It also holds free-text information, with lengths
 * limited by the class constants.
 */
using System.ComponentModel.DataAnnotations;
using SyveTor.Shared.Attributes;

namespace SyveTor.Shared.Entities;

public class Job : Entity
{
    public const int MAX_INFORMATION_LEN = 1024;
    public const int MAX_ENTITY_LEN = 50;

    [Required]
    public JobStatus Status { get; set; }

    [Required]
    public JobType Type { get; set; }

    [IgnoreChangeLog]
    public DateTime? CreatedAt { get; set; } = DateTime.Now;

    [IgnoreChangeLog]
    public DateTime? UpdatedAt { get; set; }

    [MaxLength(MAX_ENTITY_LEN)]
    public string? EntitySource { get; set; }
    public int SourceId { get; set; }

    [MaxLength(MAX_ENTITY_LEN)]
    public string? EntityTarget { get; set; }
    public int TargetId { get; set; }

    [MaxLength(MAX_INFORMATION_LEN)]
    public string? Information { get; set; }
}
