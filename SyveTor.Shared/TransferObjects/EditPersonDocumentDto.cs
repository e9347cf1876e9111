/*
 * Edit form model for one person's copy of a document: which document and person, the file name,
 * entry time, expiry and state.
 */
using System.ComponentModel.DataAnnotations;
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// DTO to edit a person's document.
/// </summary>
public class EditPersonDocumentDto : BaseDto
{
    public int DocumentId { get; set; }
    public string DocumentName { get; set; } = "";
    public int PersonId { get; set; }
    [Display(Name = "Dateiname")]
    public string? FileName { get; set; }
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
    /// True only when State is Valid and ValidUntil lies after the current local time; an expired
    /// document whose state is Valid reports false.
    /// </summary>
    public bool IsValid => State == PersonDocumentState.Valid && DateTime.Now < ValidUntil;
}
