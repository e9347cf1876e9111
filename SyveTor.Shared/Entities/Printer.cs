/*
 * A printer entity with a display name, a system printer name, a type, and flags for deactivation
 * and blocking. Both names are trimmed when they are set.
 */
#nullable enable

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities;

[PublicAPI]
public class Printer : Entity
{
    [Required]
    public string Name
    {
        // Setting null stores null, and this getter then returns null even though the type is
        // non-nullable.
        get => _name!;
        set => _name = value?.Trim();
    }
    private string? _name;

    [Required]
    [Display(Name = "Druckername")]
    public string PrinterName
    {
        get => _printerName!;
        set => _printerName = value?.Trim();
    }
    private string? _printerName;

    [Required]
    [Display(Name = "Typ")]
    public PrinterType Type { get; set; }

    [Required]
    [DefaultValue(false)]
    public bool IsDeactivated { get; set; }

    [Required]
    [DefaultValue(false)]
    public bool IsBlocked { get; set; }
}
