/*
 * Location edit form with validated text fields, copied both ways with the Location entity;
 * optional country and printer ids become 0 on the DTO and null on the entity.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.TransferObjects;

public class EditLocationDto
{
    /// <summary>
    /// The private setter means only the CopyTo methods set Id; a DTO made with the parameterless
    /// constructor keeps 0 and writes 0 into the entity.
    /// </summary>
    public int Id { get; private set; }

    [Required]
    [StringLength(100, MinimumLength = 2, ErrorMessage = "{0} muss zwischen {2} und {1} Zeichen lang sein.")]
    public string Name { get; set; }
    [StringLength(10, MinimumLength = 2, ErrorMessage = "{0} muss zwischen {2} und {1} Zeichen lang sein.")]
    public string ShortName { get; set; }
    public int DefaultPrinterId { get; set; }

    [Display(Name = "Straße")]
    [StringLength(256, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    [Description("The address of the person")]
    public string Address { get; set; }

    [Display(Name = "PLZ")]
    [StringLength(20, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    [Description("The zipcode of the person")]
    public string ZipCode { get; set; }

    [Display(Name = "Ort")]
    [StringLength(256, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    public string City { get; set; }

    public int? CountryId { get; set; }

    public int? ClientId { get; set; }

    public EditLocationDto() { }
    public EditLocationDto(Entities.Location value) => CopyTo(value, this);

    public static void CopyTo(Entities.Location source, EditLocationDto target)
    {
        target.Id = source.Id;
        target.ClientId = source.ClientId;
        target.Name = source.Name;
        target.ShortName = source.ShortName;
        target.Address = source.Address;
        target.City = source.City;
        target.ZipCode = source.ZipCode;
        // A missing country becomes 0 although the property allows null, so the form sees 0 as no
        // country.
        target.CountryId = source.CountryId ?? 0;
        target.DefaultPrinterId = source.DefaultPrinterId ?? 0;
    }

    public static void CopyTo(EditLocationDto source, Entities.Location target)
    {
        target.Id = source.Id;
        target.ClientId = source.ClientId;
        target.Name = source.Name;
        target.ShortName = source.ShortName;
        target.Address = source.Address;
        target.City = source.City;
        target.ZipCode = source.ZipCode;
        // Null or non-positive country ids become null: null > 0 is false, so null stays null, 0
        // becomes null and 4 stays 4.
        target.CountryId = source.CountryId > 0 ? source.CountryId : null;
        // Same rule for the printer: 0 or below means no printer.
        target.DefaultPrinterId = source.DefaultPrinterId <= 0 ? null : source.DefaultPrinterId;
    }
}
