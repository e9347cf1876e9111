/*
 * Edit form model for a company, converted both ways with the Company entity through two CopyTo
 * overloads. Both overloads copy the same fields, including the ten free fields of IFreeField.
 * Validation limits the name to 2 to 256 characters, address and city to 256, zip code to 20 and
 * each free field to IFreeField.MAX_FIELD_SIZE, and requires the logo to be a URL. The only value
 * converted on the way is the country id, where 0 in the form means no country.
 */
using System.ComponentModel.DataAnnotations;
using SyveTor.Shared.Entities;
using System.ComponentModel;

namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// The empty primary constructor lets the type be created blank; the Company constructor chains to
/// it and then copies the entity.
/// </summary>
public class EditCompanyDto() : IFreeField
{
    public int Id { get; set; }

    [Required(ErrorMessage = "Name darf nicht leer sein.")]
    [StringLength(256, MinimumLength = 2, ErrorMessage = "{0} muss zwischen {2} und {1} Zeichen lang sein.")]
    [Description("Name der Firma")]
    public string Name { get; set; } = "";

    [Display(Name = "Straße")]
    [StringLength(256, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    public string? Address { get; set; }

    [Display(Name = "PLZ")]
    [StringLength(20, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    public string? ZipCode { get; set; }

    [Display(Name = "Ort")]
    [StringLength(256, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    public string? City { get; set; }

    [Display(Name = "Land")]
    public int? CountryId { get; set; }

    [MaxLength(256)]
    [Url]
    public string? LogoUrl { get; set; }

    public bool IsDeleted { get; set; }

    public EditCompanyDto(Company entity) : this()
        => CopyTo(entity, this);

    /// <summary>
    /// Writes the form values into the entity, including Id and IsDeleted.
    /// </summary>
    public static void CopyTo(EditCompanyDto source, Company target)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        target.Address = source.Address;
        target.City = source.City;
        target.ZipCode = source.ZipCode;
        target.IsDeleted = source.IsDeleted;
        target.LogoUrl = source.LogoUrl;
        // Any country id below 1 becomes null, so 0 or -1 clears the country; null stays null
        // because comparing null with 1 is false.
        target.CountryId = source.CountryId < 1 ? null : source.CountryId;
        // Free fields are copied unchanged in both directions, and both overloads list all ten.
        target.FreeField1 = source.FreeField1;
        target.FreeField2 = source.FreeField2;
        target.FreeField3 = source.FreeField3;
        target.FreeField4 = source.FreeField4;
        target.FreeField5 = source.FreeField5;
        target.FreeField6 = source.FreeField6;
        target.FreeField7 = source.FreeField7;
        target.FreeField8 = source.FreeField8;
        target.FreeField9 = source.FreeField9;
        target.FreeField10 = source.FreeField10;
    }

    /// <summary>
    /// Copies the data from the given <paramref name="source"/> <see cref="Company"/> entity to the specified <paramref name="target"/> <see cref="EditCompanyDto"/>.
    /// </summary>
    /// <param name="source">The source <see cref="Company"/> entity containing the data to be copied.</param>
    /// <param name="target">The target <see cref="EditCompanyDto"/> to which the data will be copied.</param>
    public static void CopyTo(Company source, EditCompanyDto target)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        target.Address = source.Address;
        target.City = source.City;
        target.ZipCode = source.ZipCode;
        target.IsDeleted = source.IsDeleted;
        target.LogoUrl = source.LogoUrl;
        // Null becomes 0, which the saving overload maps back to null, so a round trip keeps a
        // missing country missing.
        target.CountryId = source.CountryId ?? 0;
        target.FreeField1 = source.FreeField1;
        target.FreeField2 = source.FreeField2;
        target.FreeField3 = source.FreeField3;
        target.FreeField4 = source.FreeField4;
        target.FreeField5 = source.FreeField5;
        target.FreeField6 = source.FreeField6;
        target.FreeField7 = source.FreeField7;
        target.FreeField8 = source.FreeField8;
        target.FreeField9 = source.FreeField9;
        target.FreeField10 = source.FreeField10;
    }

    /// <summary>
    /// Each free field shares the length limit IFreeField.MAX_FIELD_SIZE.
    /// </summary>
    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField1 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField2 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField3 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField4 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField5 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField6 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField7 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField8 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField9 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField10 { get; set; }
}
