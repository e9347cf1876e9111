/*
 * Ties a person to an event through an invitation code. It records whether the invitation was
 * used, whether it is an update, and when it was sent and used.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.Entities;

public class Invitation : Entity
{
    [Required]
    [MaxLength(40)]
    public string? InvitationCode { get; set; }

    [Required]
    [ForeignKey("Person")]
    public int PersonId { get; set; }

    [NotMapped]
    public Person? Person { get; set; }

    [Required]
    [ForeignKey("Event")]
    public int EventId { get; set; }

    [NotMapped]
    public Event? Event { get; set; }

    [Required]
    public bool IsUsed { get; set; }

    [Required]
    public bool IsUpdate { get; set; }

    public DateTime? UseDate { get; set; }

    public DateTime? SendDate { get; set; }

    public static string GenerateInvitationCode()
    {
        // "INV:" plus a 36-character hyphenated GUID gives 40 characters, which matches the
        // MaxLength of InvitationCode.
        return $"INV:{Guid.NewGuid()}";
    }
}
