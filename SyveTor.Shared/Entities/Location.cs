/*
 * Named location of a client with an optional short name, a default flag and an optional default
 * printer. It also holds the users assigned to it and one seed record.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyveTor.Shared.Entities;

public class Location : AddressEntity
{
    [Required]
    public int? ClientId { get; set; }

    [Required]
    [StringLength(100, ErrorMessage = "{0} muss zwischen {2} und {1} Zeichen lang sein.", MinimumLength = 2)]
    public string? Name { get; set; }

    /// <summary>
    /// Not required: StringLength skips null, so the 2 to 10 character rule applies only when a
    /// short name is given.
    /// </summary>
    [StringLength(10, ErrorMessage = "{0} muss zwischen {2} und {1} Zeichen lang sein.", MinimumLength = 2)]
    public string? ShortName { get; set; }

    [Required]
    public bool IsDefault { get; set; }

    public int? DefaultPrinterId { get; set; }

    [NotMapped]
    [ForeignKey("DefaultPrinterId")]
    public Printer? DefaultPrinter { get; set; }

    public ICollection<ApplicationUser> AssignedUsers { get; set; } = [];

    /// <summary>
    /// Yields one default location with Id 1 under ClientId 1, matching the client that
    /// Client.GetSeedData yields.
    /// </summary>
    public static IEnumerable<Location> GetSeedData()
    {
        yield return new Location
        {
            Id = 1,
            ClientId = 1,
            IsDefault = true,
            ShortName = "STD",
            Name = "Standard-Standort"
        };
    }
}
