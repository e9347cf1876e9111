using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace SyveTor.Shared.Entities;

/// <summary>
/// Diese Klasse enthält alle Einstellungen für die Applikation.
/// </summary>
public class Config : Entity
{
    /// <summary>
    /// Diese Eigenschaft enthält den Wert der Einstellung.
    /// </summary>
    [MaxLength(256, ErrorMessage = "The value must have at maximum 256 characters.")]
    [Description("The value of the configuration element.")]
    public string? Value { get; set; }

    /// <summary>
    /// Diese Eigenschaft enthält den Sichtbarkeits- / Obereverdeutungsgrad der Einstellung.
    /// </summary>
    [Column("ConfigScope")]
    public SettingsScope SettingsScope { get; set; }
    /// <summary>
    /// Diese Eigenschaft enthält den Schlüssel der Einstellung.
    /// </summary>
    [Required]
    [MaxLength(32, ErrorMessage = "The key must have at maximum 32 characters.")]
    [Description("The key of the configuration element.")]
    public string Key { get; set; } = "";
}
