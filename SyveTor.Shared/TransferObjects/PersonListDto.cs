/*
 * Read-only list row for a person, with German display labels. It is filled either from a Person
 * entity or from a PersonEditDto, through two CopyTo overloads called by the matching
 * constructors. The entity overload also fills block state, the deleted flag and the country name;
 * the edit overload leaves those at their defaults.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

public class PersonListDto : BaseDto
{
    [Display(Name = "Land")]
    public string CountryName { get; set; }

    [Display(Name = "Titel")]
    public string Title { get; set; }

    [Display(Name = "Vorname")]
    public string FirstName { get; set; }

    [Display(Name = "Nachname")]
    public string LastName { get; set; }

    [Display(Name = "Name")]
    [NotMapped]
    public string FullName { get { return FirstName + " " + LastName; } }

    [Display(Name = "E-Mail")]
    public string EmailAddress { get; set; }

    [Display(Name = "Telefon")]
    public string PhoneNumber { get; set; }

    [Display(Name = "Firma")]
    public string CompanyName { get; set; }

    public int? CompanyId { get; set; }

    [Display(Name = "Gesperrt")]
    public bool IsBlocked { get; set; }

    public bool IsDeleted { get; set; }
    
    [Display(Name = "Mitarbeiter")]
    public bool CanHost { get; set; }

    /// <summary>
    /// Null when the source has no Company object, which is not the same as false.
    /// </summary>
    public bool? CompanyIsBlocked { get; set; }

    public string Department { get; set; }

    public PersonListDto() { }

    public PersonListDto(Person value)
    {
        CopyTo(value, this);
    }

    public PersonListDto(PersonEditDto value)
    {
        CopyTo(value, this);
    }

    public static void CopyTo(Person source, PersonListDto target)
    {
        target.Id = source.Id;
        target.Title = source.Title;
        target.CanHost = source.CanHost;
        target.FirstName = source.FirstName;
        target.LastName = source.LastName;
        target.EmailAddress = source.EmailAddress;
        target.PhoneNumber = source.PhoneNumber;
        target.IsBlocked = source.IsBlocked;
        target.IsDeleted = source.IsDeleted;
        target.Department = source.Department;

        target.CompanyId = source.CompanyId;
        target.CompanyName = source.Company?.Name;
        target.CompanyIsBlocked = source.Company?.IsBlocked;
        target.CountryName = source.Country?.Name;
    }

    /// <summary>
    /// CompanyId is copied from the edit model's int, so 0 stays 0 here instead of becoming null.
    /// CompanyName comes from source.Company, not source.CompanyName, so it is null unless a
    /// Company object is set.
    /// </summary>
    public static void CopyTo(PersonEditDto source, PersonListDto target)
    {
        target.Id = source.Id;
        target.Title = source.Title;
        target.CanHost = source.CanHost;
        target.FirstName = source.FirstName;
        target.LastName = source.LastName;
        target.EmailAddress = source.EmailAddress;
        target.PhoneNumber = source.PhoneNumber;
        target.Department = source.Department;

        target.CompanyId = source.CompanyId;
        target.CompanyName = source.Company?.Name;
        target.CompanyIsBlocked = source.Company?.IsBlocked;
    }
}
