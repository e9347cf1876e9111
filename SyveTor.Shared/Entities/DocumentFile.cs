/*
 * Links one file name to a document and a language, with a deletion flag and a derived PDF file
 * name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyveTor.Shared.Entities;

public class DocumentFile : Entity
{
    private string _fileName;
    
    [Required]
    public string FileName
    {
        get => _fileName;
        set => _fileName = value?.Trim()!;
    }

    [ForeignKey(nameof(DocumentId))]
    public Document Document { get; set; }

    [Required]
    public int? DocumentId { get; set; }

    [ForeignKey(nameof(LanguageId))]
    public Language Language { get; set; }

    [Required]
    public int? LanguageId { get; set; }

    public bool IsDeleted { get; set; }

    [NotMapped]
    public string FileNameAsPdf => string.IsNullOrEmpty(FileName) ? string.Empty : Path.ChangeExtension(FileName, "pdf");
}
