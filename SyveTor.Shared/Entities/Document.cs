/*
 * Defines a document requirement with a trimmed name, an active flag, a type, validity and warning
 * periods in days, an optional client, its files and the attendee types it applies to.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyveTor.Shared.Entities;

public class Document : Entity
{
    private string _name = string.Empty;

    [Required]
    [MaxLength(100)]
    public string Name
    {
        get => _name;
        // The setter trims the value, so the 100-character limit applies to the trimmed name.
        // Assigning null throws a NullReferenceException.
        set => _name = value.Trim();
    }

    [Required]
    [Display(Name = "Aktiv")]
    public bool IsActive { get; set; } = true;

    [Required]
    [Display(Name = "Typ")]
    public DocumentType Type { get; set; }

    [Required]
    [Display(Name = "Gültigkeits Zeit (Tage)")]
    public int ValidityTime { get; set; }


    [Required]
    [Display(Name = "Warnung (Tage)")]
    [DefaultValue(0)]
    public int WarningTime { get; set; }

    [ForeignKey(nameof(ClientId))]
    public Client? Client { get; set; }

    public int? ClientId { get; set; }

    [NotMapped]
    public ICollection<DocumentFile> Files { get; set; } = new List<DocumentFile>();

    public List<AttendeeType> AttendeeTypes { get; set; } = new();
}
