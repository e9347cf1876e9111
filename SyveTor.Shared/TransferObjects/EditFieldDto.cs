/*
 * Keeps an editable copy of a FieldDefinition's settings. The entity constructor fills it through
 * CopyTo, while the parameterless constructor leaves the strings empty and the other properties at
 * their defaults.
 */
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// In-memory copy of a field definition, held by the FieldDefinitionStateProvider.
/// </summary>
public class EditFieldDto
{
    public string Identifier { get; set; } = "";
    public string Name { get; set; } = "";
    public bool IsActive { get; set; }
    public bool IsFreeField { get; set; }
    public bool IsRequired { get; set; }
    public FieldType Type { get; set; }
    public string Values { get; set; } = "";
    public FieldTarget FieldTarget { get; set; }

    public EditFieldDto() { }
    public EditFieldDto(FieldDefinition value) => CopyTo(value, this);

    /// <summary>
    /// Overwrites all eight properties of an existing target, so an instance can be refilled from a
    /// reloaded definition without being replaced.
    /// </summary>
    public static void CopyTo(FieldDefinition source, EditFieldDto target)
    {
        target.Identifier = source.Identifier;
        target.Name = source.Name;
        target.IsActive = source.IsActive;
        target.IsFreeField = source.IsFreeField;
        target.IsRequired = source.IsRequired;
        target.Type = source.Type;
        target.Values = source.Values;
        target.FieldTarget = source.FieldTarget;
    }
}
