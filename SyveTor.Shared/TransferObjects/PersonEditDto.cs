/*
 * Edit model for a person record. Data annotation attributes carry German labels and validation
 * messages for forms. Two static CopyTo overloads map field by field between this class and the
 * Person entity, normalizing on the way. In the DTO a missing company, language or country is 0
 * and a missing department is an empty string, while on the entity both become null. A blank email
 * is turned into null by the property setter itself, before either mapping runs. The constructor
 * that takes a Person just runs the entity-to-DTO overload on the new instance.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

public class PersonEditDto : IFreeField
{
    /// <summary>
    /// Backing field for EmailAddress, so the setter can store blanks as null.
    /// </summary>
    private string _email;

    public int Id { get; set; }

    [MaxLength(10)]
    public string Title { get; set; }

    [Display(Name = "Vorname")]
    [MaxLength(100)]
    public string FirstName { get; set; }

    /// <summary>
    /// In these placeholders {0} is the display name, {1} the maximum and {2} the minimum, giving
    /// "Nachname muss zwischen 2 und 100 Zeichen lang sein."
    /// </summary>
    [Required(ErrorMessage = "Der Nachname darf nicht leer sein.")]
    [Display(Name = "Nachname")]
    [StringLength(100, MinimumLength = 2, ErrorMessage = "{0} muss zwischen {2} und {1} Zeichen lang sein.")]
    public string LastName { get; set; }


    [Display(Name = "E-Mail")]
    [MaxLength(100)]
    [EmailAddress(ErrorMessage = "Die E-Mail Adresse ist ungültig.")]
    public string EmailAddress
    {
        get { return _email; }
        // Empty or whitespace input is stored as null, so "  " becomes null. EmailAddressAttribute
        // accepts null, so a blank email passes validation.
        set { _email = string.IsNullOrWhiteSpace(value) ? null : value; }
    }

    [Display(Name = "Telefonnummer")]
    [MaxLength(25)]
    [Phone(ErrorMessage = "Die Telefonnummer ist ungültig.")]
    public string PhoneNumber { get; set; }

    [Display(Name = "Straße")]
    [StringLength(256, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    public string Address { get; set; }

    [Display(Name = "PLZ")]
    [StringLength(20, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    public string ZipCode { get; set; }

    [Display(Name = "Ort")]
    [StringLength(256, ErrorMessage = "{0} darf maximal {1} Zeichen lang sein.")]
    public string City { get; set; }

    /// <summary>
    /// Filled only by the entity-to-DTO overload, from Company?.Name; the reverse overload does not
    /// write it back.
    /// </summary>
    public string CompanyName { get; set; }

    /// <summary>
    /// Non-nullable here, with 0 standing for no company; CopyTo to the entity turns any value
    /// below 1 into null.
    /// </summary>
    [Display(Name = "Firma")]
    public int CompanyId { get; set; }

    /// <summary>
    /// Read by the DTO-to-entity overload only when CompanyId is 0, to attach this company object
    /// to the target.
    /// </summary>
    public Company Company { get; set; }

    [Display(Name = "Sprache")]
    public int? LanguageId { get; set; }

    [Display(Name = "Land")]
    public int? CountryId { get; set; }

    /// <summary>
    /// Required always passes on a non-nullable bool, and DefaultValue is only metadata; the false
    /// start value comes from the bool default.
    /// </summary>
    [Required]
    [DefaultValue(false)]
    public bool CanHost { get; set; }

    [Required]
    [DefaultValue(false)]
    public bool InvisibleInSelfRegister { get; set; }

    [Required]
    [DefaultValue(false)]
    public bool IgnoreIcsInvites { get; set; }

    [DefaultValue(false)]
    public bool IsDeleted { get; set; }

    public string Source { get; set; }
    public DateTime? ImportDate { get; set; }
    public string ExternalPersonRef { get; set; }
    public DateTime? LastBooking { get; set; }

    [Display(Name = "Abteilung")]
    [MaxLength(50)]
    public string Department { get; set; } = "";

    /// <summary>
    /// Initialized explicitly, because DefaultValue does not set the value.
    /// </summary>
    [Required]
    [DefaultValue(PresenceState.Absent)]
    public PresenceState Status { get; set; } = PresenceState.Absent;

    /// <summary>
    /// Starts as a new instance, so a fresh DTO has a photo object rather than null.
    /// </summary>
    public PersonPhoto PersonPhoto { get; set; } = new();

    public PersonEditDto(Person entity)
    {
        CopyTo(entity, this);
    }

    public PersonEditDto() { }

    /// <summary>
    /// Scalar fields are copied as they are. PersonPhoto is assigned by reference, so target and
    /// source share one photo object.
    /// </summary>
    public static void CopyTo(PersonEditDto source, Person target)
    {
        target.Id = source.Id;
        target.Title = source.Title;
        target.FirstName = source.FirstName;
        target.LastName = source.LastName;
        target.EmailAddress = source.EmailAddress;
        target.PhoneNumber = source.PhoneNumber;
        target.CanHost = source.CanHost;
        target.InvisibleInSelfRegister = source.InvisibleInSelfRegister;
        target.IgnoreIcsInvites = source.IgnoreIcsInvites;
        target.IsDeleted = source.IsDeleted;
        target.Address = source.Address;
        target.City = source.City;
        target.ZipCode = source.ZipCode;
        target.ImportDate = source.ImportDate;
        target.Source = source.Source;
        target.ExternalPersonRef = source.ExternalPersonRef;
        target.LastBooking = source.LastBooking;
        target.Status = source.Status;
        target.PersonPhoto = source.PersonPhoto;

        // A company object is attached only when no id is chosen, e.g. Company set and CompanyId
        // 0. With CompanyId 5 the target's Company is left untouched and only the id is written
        // below.
        if (source.Company != null && source.CompanyId == 0) target.Company = source.Company;
        // A blank or whitespace department is stored as null on the entity.
        target.Department = string.IsNullOrWhiteSpace(source.Department) ? null : source.Department;

        // Values below 1 become null: CompanyId 0 gives null and 7 gives 7. For the nullable
        // LanguageId and CountryId, null < 1 is false, so null takes the second branch and stays
        // null.
        target.CompanyId = source.CompanyId < 1 ? null : source.CompanyId;
        target.LanguageId = source.LanguageId < 1 ? null : source.LanguageId;
        target.CountryId = source.CountryId < 1 ? null : source.CountryId;

        // Free fields are copied verbatim, with no blank-to-null step.
        target.FreeField1 = source.FreeField1;
        target.FreeField2 = source.FreeField2;
        target.FreeField3 = source.FreeField3;
        target.FreeField4 = source.FreeField4;
        target.FreeField5 = source.FreeField5;
        target.FreeField6 = source.FreeField6;
        target.FreeField7 = source.FreeField7;
        target.FreeField8 = source.FreeField8;
        target.FreeField9 = source.FreeField9;
        target.FreeField10 = source.FreeField10;
    }

    /// <summary>
    /// Reverse mapping. EmailAddress goes through the setter, so a blank stored email comes back as
    /// null.
    /// </summary>
    public static void CopyTo(Person source, PersonEditDto target)
    {
        target.Id = source.Id;
        target.Title = source.Title;
        target.FirstName = source.FirstName;
        target.LastName = source.LastName;
        target.EmailAddress = source.EmailAddress;
        target.PhoneNumber = source.PhoneNumber;
        target.CanHost = source.CanHost;
        target.InvisibleInSelfRegister = source.InvisibleInSelfRegister;
        target.IgnoreIcsInvites = source.IgnoreIcsInvites;
        target.IsDeleted = source.IsDeleted;
        target.Address = source.Address;
        target.City = source.City;
        target.ZipCode = source.ZipCode;
        target.ImportDate = source.ImportDate;
        target.Source = source.Source;
        target.ExternalPersonRef = source.ExternalPersonRef;
        target.LastBooking = source.LastBooking;
        target.Status = source.Status;
        // A null photo or department is replaced with an empty photo or "", matching the field
        // initializers.
        target.PersonPhoto = source.PersonPhoto ?? new PersonPhoto();
        target.Department = source.Department ?? "";
        // Null when the entity's Company navigation is not loaded or not set.
        target.CompanyName = source.Company?.Name;

        // GetValueOrDefault turns null into 0, the inverse of the below-1 check in the other
        // overload. So null on the entity becomes 0 here and maps back to null.
        target.CompanyId = source.CompanyId.GetValueOrDefault();
        target.LanguageId = source.LanguageId.GetValueOrDefault();
        target.CountryId = source.CountryId.GetValueOrDefault();

        target.FreeField1 = source.FreeField1;
        target.FreeField2 = source.FreeField2;
        target.FreeField3 = source.FreeField3;
        target.FreeField4 = source.FreeField4;
        target.FreeField5 = source.FreeField5;
        target.FreeField6 = source.FreeField6;
        target.FreeField7 = source.FreeField7;
        target.FreeField8 = source.FreeField8;
        target.FreeField9 = source.FreeField9;
        target.FreeField10 = source.FreeField10;
    }

    /// <summary>
    /// All ten free fields share the length limit IFreeField.MAX_FIELD_SIZE.
    /// </summary>
    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string FreeField1 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string FreeField2 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string FreeField3 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string FreeField4 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string FreeField5 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string FreeField6 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string FreeField7 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string FreeField8 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string FreeField9 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string FreeField10 { get; set; }
}
