/*
 * Two company views: CompanyDetailsDto carries validated editable fields and free fields and is
 * built from a Company by its only constructor, while CompanyListDto is a plain list row with
 * German display labels and no copy logic.
 */
using SyveTor.Shared.Entities;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.TransferObjects;

public class CompanyDetailsDto : IFreeFieldDto
{
    public int Id { get; set; }

    [Required]
    [MaxLength(256)]
    public string Name { get; set; }

    [DefaultValue(false)]
    public bool IsBlocked { get; set; }

    [Required]
    [DefaultValue(false)]
    public bool IsDeleted { get; set; }

    [MaxLength(265)]
    public string LogoUrl { get; set; }

    [Display(Name = "Straße")]
    public string Address { get; set; }

    [Display(Name = "PLZ")]
    public string ZipCode { get; set; }

    [Display(Name = "Ort")]
    public string City { get; set; }

    /// <summary>
    /// Starts empty and CopyTo never fills it, so a fresh details DTO has no free fields until the
    /// caller adds them.
    /// </summary>
    public IDictionary<string, string> FreeFields { get; set; } = new Dictionary<string, string>();

    public CompanyDetailsDto(Company entity) => CopyTo(entity, this);
    /// <summary>
    /// Copies from entity to DTO only; there is no reverse method here, and FreeFields and the
    /// validation attributes play no part in it.
    /// </summary>
    public static void CopyTo(Company source, CompanyDetailsDto target)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        target.IsDeleted = source.IsDeleted;
        target.IsBlocked = source.IsBlocked;
        target.Address = source.Address;
        target.City = source.City;
        target.ZipCode = source.ZipCode;
        target.LogoUrl = source.LogoUrl;
    }
}

public class CompanyListDto : BaseDto
{
    public string Name { get; set; }

    [Display(Name = "Straße")]
    public string Address { get; set; }

    [Display(Name = "PLZ")]
    public string ZipCode { get; set; }

    [Display(Name = "Ort")]
    public string City { get; set; }

    [Display(Name = "Land")]
    public string CountryName { get; set; }

    [Display(Name = "Gesperrt")]
    public bool IsBlocked { get; set; }

    [Display(Name = "Gelöscht")]
    public bool IsDeleted { get; set; }

    public CompanyListDto() { }
}
