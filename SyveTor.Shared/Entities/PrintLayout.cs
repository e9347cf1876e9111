/*
 * A print layout entity that names a report file. Name and FileName are trimmed, and one built-in
 * seed layout of the badge type is marked as the default.
 */
#nullable enable

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities;

[PublicAPI]
public class PrintLayout : Entity
{
    private string? _fileName = string.Empty;
    private string? _name = string.Empty;

    [Required]
    [Description("The name of the print layout.")]
    public string Name
    {
        get => _name!;
        // The value is trimmed on every set, so " x " is stored as "x". Setting null throws a
        // NullReferenceException.
        set => _name = value.Trim();
    }

    [Required]
    [Display(Name = "Dateiname")]
    [Description("The file name of the corresponding frx report file.")]
    public string FileName
    {
        get => _fileName!;
        set => _fileName = value.Trim();
    }

    [Required]
    [Display(Name = "Typ")]
    public PrintLayoutType Type { get; set; }

    [Required]
    [DefaultValue(false)]
    public bool IsDefault { get; set; }

    /// <summary>
    /// GetSeedData returns this same static collection on every call, so changes made to the
    /// returned layouts persist for later callers.
    /// </summary>
    private static readonly Collection<PrintLayout> SeedData =
    [
        new()
        {
            Name = "Standard Ausweis",
            FileName = "default_badge.frx",
            Type = PrintLayoutType.Badge,
            IsDefault = true
        }
    ];

    public static IEnumerable<PrintLayout> GetSeedData()
    {
        return SeedData;
    }
}
