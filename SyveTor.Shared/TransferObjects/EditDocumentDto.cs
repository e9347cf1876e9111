using System.ComponentModel.DataAnnotations;
using SyveTor.Shared.Entities;
using System.ComponentModel;

namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// Edit form for a safety document with its files.
/// </summary>
public class EditDocumentDto : BaseDto
{
    [Required]
    [MaxLength(100)]
    public string Name { get; set; } = string.Empty;

    [Required]
    public DocumentType Type { get; set; } = DocumentType.ManualSafetyInstructions;

    [Required]
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Required on an int always passes, so WarningTime is 0 unless set.
    /// </summary>
    [Required]
    [DefaultValue(0)]
    public int WarningTime { get; set; }

    [Required]
    public int ValidityTime { get; set; }

    /// <summary>
    /// LanguageId is not copied in either direction, so it keeps its default 0 after loading from
    /// an entity.
    /// </summary>
    [Required]
    public int LanguageId { get; set; }

    public ICollection<DocumentFile> Files { get; set; } = [];

    public EditDocumentDto()
    {
    }

    public EditDocumentDto(Document value) => CopyTo(value, this);

    /// <summary>
    /// Copies the data from the given <paramref name="source"/> Document entity to the specified <paramref name="target"/> EditDocumentDto.
    /// </summary>
    public static void CopyTo(Document source, EditDocumentDto target)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        target.Type = source.Type;
        target.IsActive = source.IsActive;
        target.ValidityTime = source.ValidityTime;
        target.WarningTime = source.WarningTime;
        // Shares the entity's file collection rather than copying it, so changes to the form's
        // files change the entity's collection.
        target.Files = source.Files;
    }

    /// <summary>
    /// Copies the data from the given <paramref name="source"/> EditDocumentDto to the specified <paramref name="target"/> Document entity.
    /// </summary>
    public static void CopyTo(EditDocumentDto source, Document target)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        target.Type = source.Type;
        target.IsActive = source.IsActive;
        target.ValidityTime = source.ValidityTime;
        target.WarningTime = source.WarningTime;
        // Files are merged into the existing collection instead of replacing it.
        MapList(source.Files, target.Files);
    }
}
