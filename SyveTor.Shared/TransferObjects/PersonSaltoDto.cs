/*
 * Flat person record with German display labels, pairing name, company, country and block state
 * with external person and badge references; it has no mapping code of its own.
 */
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.TransferObjects;

public class PersonSaltoDto
{
    [Display(Name = "Land")]
    public string CountryName { get; set; }

    [Display(Name = "Titel")]
    public string Title { get; set; }

    [Display(Name = "Vorname")]
    public string FirstName { get; set; }

    [Display(Name = "Nachname")]
    public string LastName { get; set; }

    [Display(Name = "E-Mail")]
    public string EmailAddress { get; set; }

    [Display(Name = "Firma")]
    public string CompanyName { get; set; }

    [Display(Name = "Gesperrt")]
    public bool IsBlocked { get; set; }

    /// <summary>
    /// Both external references are plain strings with no validation attributes.
    /// </summary>
    [Display(Name = "Ext. Personen Ref.")]
    public string ExternalPersonRef { get; set; }

    [Display(Name = "Ext. Ausweis Ref.")]
    public string ExternalBadgeRef { get; set; }

    [Display(Name = "Nur Ausweis anlegen")]
    public bool OnlyAddBadge { get; set; }
}
