/*
 * Records one activity as a flat row: who acted (a name and an optional person id), which object
 * was affected (an id plus its ObjectType, with no navigation to it), the company, a message, the
 * required action and the executor, optionally tied to a client.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyveTor.Shared.Entities;

public class ActivityEntry : Entity
{
    /// <summary>
    /// New entries are stamped with the local time when they are constructed, and assigning
    /// DateTime afterwards replaces that stamp.
    /// </summary>
    public ActivityEntry()
    {
        DateTime = DateTime.Now;
    }

    public DateTime DateTime { get; set; }

    [MaxLength(200)]
    public string? PersonName { get; set; }

    public int? PersonId { get; set; }

    [Description("Reference to object (id).")]

    public int? ObjectReferenceId { get; set; }

    public ObjectType ObjectType { get; set; }

    [MaxLength(256)]
    public string? CompanyName { get; set; }

    [MaxLength(400)]
    public string? Message { get; set; }

    [Required]
    public Activity Action { get; set; }

    [MaxLength(150)]
    public string? Executor { get; set; }

    [Description("The client this archive entry belongs to.")]
    [ForeignKey("ClientId")]
    public Client? Client { get; set; }

    public int? ClientId { get; set; }
}
