using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.Entities;

/// <summary>
/// This class is used to store custom field definitions in the database.
/// </summary>
public abstract class FieldDefinition : Entity
{
    /// <summary>
    /// Identifier and Name are required but have no length limit here.
    /// </summary>
    [Required]
    [Description("The Identifier of the field")]
    public string Identifier { get; set; }

    [Required]
    [Description("The name of the field.")]
    public string Name { get; set; }

    [Required]
    [DefaultValue(true)]
    [Description("Determines if the field is used.")]
    public bool IsActive { get; set; }

    /// <summary>
    /// The initializer sets true on new instances. The DefaultValue attribute states false.
    /// </summary>
    [Required]
    [DefaultValue(false)]
    [Description("Determines if the field is a free field.")]
    public bool IsFreeField { get; set; } = true;

    [Required]
    [DefaultValue(false)]
    [Description("Determines if the field is required.")]
    public bool IsRequired { get; set; }

    [Required]
    [DefaultValue(FieldType.Text)]
    [Description("The data type of the field.")]
    public FieldType Type { get; set; }

    /// <summary>
    /// Values defaults to an empty string rather than null and is limited to 2048 characters.
    /// </summary>
    [MaxLength(2048)]
    public string Values { get; set; } = "";

    /// <summary>
    /// The concrete subclasses add no members. Which entity a definition applies to is told apart
    /// by subclass and by FieldTarget.
    /// </summary>
    [Required]
    public FieldTarget FieldTarget { get; set; }
}

/// <summary>
/// This class is used to store Person field definitions in the database.
/// </summary>
public sealed class PersonFreeField : FieldDefinition
{
}

/// <summary>
/// This class is used to store Compmny field definitions in the database.
/// </summary>
public sealed class CompanyFreeField : FieldDefinition
{
}

/// <summary>
/// This class is used to store Event field definitions in the database.
/// </summary>
public sealed class EventFreeField : FieldDefinition
{
}
