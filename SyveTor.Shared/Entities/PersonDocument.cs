using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyveTor.Shared.Entities;

public class PersonDocument : Entity
{
    [Display(Name = "Dokument")]
    [ForeignKey(nameof(DocumentId))]
    public Document Document { get; set; }

    public int DocumentId { get; set; }

    [Display(Name = "Dateiname")]
    public string FileName { get; set; }

    [ForeignKey(nameof(PersonId))]
    public Person Person { get; set; }

    public int PersonId { get; set; }

    [Required]
    [Display(Name = "Eingetragen am")]
    public DateTime Timestamp { get; set; }

    [Required]
    [Display(Name = "Gültig bis")]
    public DateTime ValidUntil { get; set; }

    [Required]
    [Display(Name = "Status")]
    public PersonDocumentState State { get; set; }

    /// <summary>
    /// This compares against local time with a strict less-than, so a document stops being valid at
    /// exactly ValidUntil. A state other than Valid is never valid, whatever the date.
    /// </summary>
    public bool IsValid => State == PersonDocumentState.Valid && DateTime.Now < ValidUntil;
}
