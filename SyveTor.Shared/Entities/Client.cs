/*
 * Client entity with a trimmed name, its locations and one seed record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.Entities;

public class Client : Entity
{
    private string? _name;

    /// <summary>
    /// Iterator yielding a single client with Id 1, which is the value Company.ClientId defaults to
    /// and the id the seed Location refers to. Each enumeration builds a new instance.
    /// </summary>
    public static IEnumerable<Client> GetSeedData()
    {
        yield return new Client
        {
            Id = 1,
            Name = "Default"
        };
    }

    [Required]
    [MaxLength(64, ErrorMessage = "Client name must have at maximum 64 characters.")]
    [Description("The name of the client.")]
    public string? Name
    {
        get => _name;
        // Trimming happens before validation reads the value, so the 64-character limit applies to
        // the trimmed name.
        set => _name = value?.Trim();
    }

    public ICollection<Location> Locations { get; set; } = new List<Location>();
}
