/*
 * Base type for entities with a postal address. Street, zip code and city are trimmed on
 * assignment, and the country is referenced by CountryId next to a navigation property kept out of
 * the mapped model.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace SyveTor.Shared.Entities;

public class AddressEntity : Entity
{
    private string? _address;
    private string? _city;
    private string? _zipCode;

    [Display(Name = "Straße")]
    [StringLength(256, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    [Description("The address of the person")]
    public string? Address
    {
        get => _address;
        // Null stays null, and other values lose surrounding whitespace, so "  abc " is stored as
        // "abc" and whitespace-only input becomes an empty string. StringLength is checked against
        // the trimmed value.
        set => _address = value?.Trim();
    }

    [Display(Name = "PLZ")]
    [StringLength(20, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    [Description("The zipcode of the person")]
    public string? ZipCode
    {
        get => _zipCode;
        set => _zipCode = value?.Trim();
    }

    [Display(Name = "Ort")]
    [StringLength(256, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    public string? City
    {
        get => _city;
        set => _city = value?.Trim();
    }

    [Display(Name = "Land")]
    [NotMapped]
    [ForeignKey("CountryId")]
    [Description("The country where the person lives.")]
    public Country? Country { get; set; }

    public int? CountryId { get; set; }
}
