/*
 * Stores a locale that devices can use, and its seed data builds one Language per supported
 * culture.
 */
using SyveTor.Localization;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.Entities;

public class Language : Entity
{
    [Required]
    public string LocaleName { get; set; } = "";

    [Required]
    public bool IsActive { get; set; } = true;

    [Required]
    public bool IsDefault { get; set; }

    public ICollection<Device> Devices { get; set; } = new List<Device>();


    public static IEnumerable<Language> GetSeedData()
    {
        // Because this is an iterator, it creates new objects on each enumeration and marks as
        // default the culture equal to Base.DefaultCulture.
        foreach (var culture in Base.SupportedCultures)
        {
            yield return new Language { LocaleName = culture.Name, IsActive = true, IsDefault = Equals(culture, Base.DefaultCulture) };
        }
    }
}
