using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Attributes;
#nullable enable

namespace SyveTor.Shared.Entities;
[PublicAPI]
public class Person : AddressEntity, IAuditable, IFreeField
{
    /// <summary>
    /// The companies id this person is related to.
    /// </summary>
    public int? CompanyId { get; set; }

    /// <summary>
    /// The persons preferred language.
    /// </summary>
    public int? LanguageId { get; set; }

    /// <summary>
    /// Stored photo.
    /// </summary>
    public int? PersonPhotoId { get; set; }

#pragma warning disable CA1819 // Properties should not return arrays
    [MaxLength(10)]
    public string? Title
    {
        get => _title;
        // A null title stays null, and surrounding whitespace is stripped before storage, so a
        // whitespace-only value is stored as an empty string rather than null.
        set => _title = value?.Trim();
    }
    private string? _title;

#pragma warning disable CA1819 // Properties should not return arrays
    [MaxLength(100)]
    public string? FirstName
    {
        get => _firstName;
        set => _firstName = value?.Trim();
    }
    private string? _firstName;

#pragma warning disable CA1819 // Properties should not return arrays
    [Required]
    [MaxLength(100)]
    public string LastName
    {
        // The null-forgiving read assumes LastName was assigned; a fresh instance returns null
        // here despite the non-nullable type.
        get => _lastName!;
        set => _lastName = value?.Trim();
    }
    private string? _lastName;

#pragma warning disable CA1819 // Properties should not return arrays
    [MaxLength(100)]
    [EmailAddress]
    public string? EmailAddress
    {
        get => _email;
        // Blank or whitespace-only input is stored as null, not as an empty string, so "no email"
        // has a single representation.
        set => _email = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
    private string? _email;

    [MaxLength(25)]
    [Phone]
    public string? PhoneNumber
    {
        get => _phone;
        // Same normalisation as EmailAddress: blank input becomes null, anything else is trimmed.
        set => _phone = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
    private string? _phone;

    [MaxLength(40)]
    public string? ExternalPersonRef { get; set; }

    #region Import meta
    /// <summary>
	/// Darf nicht geändert werden.
	/// </summary>
    [IgnoreChangeLog]
    public DateTime? ImportDate { get; set; }

    [IgnoreChangeLog]
    public string? Source { get; set; }
    #endregion

    /// <summary>
    /// The full name of the person: first name, last name.
    /// </summary>
    [NotMapped]
    public string FullName => FirstName + " " + LastName;

#pragma warning disable CA1819 // Properties should not return arrays
    [MaxLength(50)]
    public string? Department 
    {
        get => _department;
        set => _department = value?.Trim();
    }
    private string? _department;

    /// <summary>
    /// Block persons entry at the location.
    /// </summary>
    [Required]
	[DefaultValue(false)]
	public bool IsBlocked { get; set; }

    /// <summary>
    /// Marks the person as deleted.
    /// </summary>
    [Required]
	[DefaultValue(false)]
    public bool IsDeleted { get; set; }

    public DateTime? DeletedAt { get; set; }

#pragma warning disable CA1819
    /// <summary>
    /// The current status of the person.
    /// </summary>
    [Required]
    [DefaultValue(PresenceState.Absent)]
    [IgnoreChangeLog]
    public PresenceState Status { get; set; } = PresenceState.Absent;
#pragma warning restore CA1819 

    /// <summary>
    /// Uses local time, not UTC, so the value depends on the server's time zone.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.Now;

    /// <summary>
    /// The point of time a person has successfully completed a check in.
    /// </summary>
    [IgnoreChangeLog]
    public DateTime? LastBooking { get; set; }

    [IgnoreChangeLog]
    public DateTime? LastPresenceUpdate { get; set; }

    [IgnoreChangeLog]
    public int? LastBookingLocationId { get; set; }

	#region set automatically
    /// <summary>
	/// Set only by import.
	/// </summary>
    [Required]
    [MaxLength(4)]
    [Unicode(false)]
    public string FirstNameSoundex { get; set; } = string.Empty;

	/// <summary>
	/// Set only by import.
	/// </summary>
	[Required]
	[MaxLength(4)]
	[Unicode(false)]
	public string LastNameSoundex { get; set; } = string.Empty;	

	[MaxLength(50)]
	public string? StrRefId { get; set; }

	/// <summary>
	/// Reference, first and last name in one text, written by PersonRepository after each save.
	/// </summary>
	[IgnoreChangeLog]
	public string? SearchField { get; set; }
	#endregion

    /// <summary>
    /// Used for persistence of documents when a person is attended to an event.
    /// </summary>
    [NotMapped]
    public IList<PersonDocument> Documents { get; set; } = new List<PersonDocument>();

    /// <summary>
    /// Allows the host to register himself to an event using the ics import.
    /// </summary>
    [Required]
    [DefaultValue(false)]
    public bool CanHost { get; set; }

    /// <summary>
    /// Prevents the person from registering himself using the self checkin function.
    /// </summary>
    [Required]
    [DefaultValue(false)]
    public bool InvisibleInSelfRegister { get; set; }

    /// <summary>
    /// Prevents importing calendar invites from mailbox
    /// </summary>
    [Required]
    [DefaultValue(false)]
    public bool IgnoreIcsInvites { get; set; }


    /// <summary>
    /// Marked NotMapped, so the navigation is not loaded or saved with the person even though the
    /// key column is mapped.
    /// </summary>
    [NotMapped]
    [ForeignKey(nameof(LastBookingLocationId))]
    public Location? LastBookingLocation { get; set; }

    /// <summary>
    /// PersonPhoto is the only mapped navigation on this entity.
    /// </summary>
    [ForeignKey(nameof(PersonPhotoId))]
    public PersonPhoto? PersonPhoto { get; set; }

    [NotMapped]
    [ForeignKey(nameof(LanguageId))]
    public Language? Language { get; set; }

    [NotMapped]
    [ForeignKey(nameof(CompanyId))]
    public Company? Company { get; set; }

    /// <summary>
    /// Ten free fields satisfy IFreeField; all share its 256-character limit.
    /// </summary>
    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField1 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField2 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField3 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField4 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField5 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField6 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField7 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField8 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField9 { get; set; }

    [MaxLength(IFreeField.MAX_FIELD_SIZE)]
    public string? FreeField10 { get; set; }
}
