/*
 * Declares ten free-text fields capped at MAX_FIELD_SIZE characters, together with enums for a
 * field's data type and for the kind of record it applies to. Person implements this interface
 * with nullable FreeField1 to FreeField10 and uses the same constant for its own MaxLength limits.
 */
using System.ComponentModel.DataAnnotations;
using SyveTor.Shared.Attributes;

namespace SyveTor.Shared.Entities
{
    public interface IFreeField
    {
        /// <summary>
        /// A shared limit of 256, used by MaxLength both on this interface and on Person's matching
        /// properties.
        /// </summary>
        public const int MAX_FIELD_SIZE = 256;

        [MaxLength(MAX_FIELD_SIZE)]
        string FreeField1 { get; set; }

        [MaxLength(MAX_FIELD_SIZE)]
        string FreeField2 { get; set; }

        [MaxLength(MAX_FIELD_SIZE)]
        string FreeField3 { get; set; }

        [MaxLength(MAX_FIELD_SIZE)]
        string FreeField4 { get; set; }

        [MaxLength(MAX_FIELD_SIZE)]
        string FreeField5 { get; set; }

        [MaxLength(MAX_FIELD_SIZE)]
        string FreeField6 { get; set; }

        [MaxLength(MAX_FIELD_SIZE)]
        string FreeField7 { get; set; }

        [MaxLength(MAX_FIELD_SIZE)]
        string FreeField8 { get; set; }

        [MaxLength(MAX_FIELD_SIZE)]
        string FreeField9 { get; set; }

        [MaxLength(MAX_FIELD_SIZE)]
        string FreeField10 { get; set; }
    }

    public enum FieldType
    {
        [Display(Name = "Text")]
        Text,

        [Display(Name = "Zahl")]
        Number,

        [Display(Name = "Ja/Nein")]
        Checkbox,

        /// <summary>
        /// Internal carries EnumIgnore. It still holds the value 3, between Checkbox and Dropdown.
        /// </summary>
        [Display(Name = "Intern")]
        [EnumIgnore]
        Internal,

        [Display(Name = "Auswahl")]
        Dropdown
    }

    public enum FieldTarget
    {
        [Display(Name = "Person")]
        Person,

        [Display(Name = "Firma")]
        Company,

        [Display(Name = "Termin")]
        Event
    }
}
