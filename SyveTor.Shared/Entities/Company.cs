/*
 * Company record built on the address base. It adds a trimmed name, block and delete flags, a logo
 * URL, a link to a client, its persons, a creation timestamp and ten free-text fields bounded by
 * IFreeField.MAX_FIELD_SIZE.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyveTor.Shared.Entities;

public class Company : AddressEntity, IAuditable, IFreeField
{
    private string _name = "";

    [Required]
    [MaxLength(256)]
    public string Name
    {
        get => _name; 
        // Unlike the address setters, this calls Trim directly, so assigning null throws
        // NullReferenceException and callers must pass a string.
        set => _name = value.Trim();
    }

    /// <summary>
    /// DefaultValueAttribute is metadata only; the false value here comes from the bool default,
    /// not from the attribute.
    /// </summary>
    [DefaultValue(false)]
    public bool IsBlocked { get; set; }

    [Required]
    [DefaultValue(false)]
    public bool IsDeleted { get; set; }

    [MaxLength(265)]
    public string? LogoUrl { get; set; }

    /// <summary>
    /// Matches the Id of the single record that Client.GetSeedData yields.
    /// </summary>
    public int? ClientId { get; set; } = 1; // single client version: default = 1

    [NotMapped]
    [ForeignKey("ClientId")]
    public Client? Client { get; set; }

    public IList<Person> Persons { get; set; } = new List<Person>();
    /// <summary>
    /// Initialised to local time at construction; any later assignment replaces it.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.Now;

    /// <summary>
    /// All ten free fields share this length cap from IFreeField.MAX_FIELD_SIZE.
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
