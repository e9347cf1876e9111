/*
 * Stores one field-level change: who made it and when, the object's id and ObjectType, the kind of
 * change, and the old and new values, each capped at 128 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyveTor.Shared.Entities;

public class ChangeEntry : Entity
{
    [Required]
    public DateTime Timestamp { get; set; }

    [Required]
    [MaxLength(32)]
    public string User { get; set; }

    [Required]
    public int ObjectReference { get; set; }

    [Required]
    public ObjectType ObjectType { get; set; }

    [Required]
    public ChangeAction Action { get; set; }

    [Required]
    [MaxLength(32)]
    public string FieldName { get; set; }

    [MaxLength(128)]
    public string? OldValue { get; set; }

    [MaxLength(128)]
    public string? NewValue { get; set; }

    /// <summary>
    /// IsAdded and Entity are NotMapped, so they exist only in memory and are never written with
    /// the row.
    /// </summary>
    [NotMapped]
    public bool IsAdded { get; set; }

    [NotMapped]
    public object? Entity { get; set; }
}
