/*
 * Holds the state of one session on a device: the device settings, a self-registration form, the
 * person, company and event data being collected, the current step and target action, culture,
 * documents to accept and signature. A new session starts at LanguageSelect and takes the device's
 * attendee type, with null mapped to 0.
 */
using SyveTor.Shared.Entities;
using System.Globalization;

namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// Ids of the person, company, event, attendee and contact person, flags marking which of the first
/// three are new, and the objects loaded or entered for each.
/// </summary>
public class DevicePersonModel
{
    public int PersonId { get; set; }
    public int CompanyId { get; set; }
    public int EventId { get; set; }
    public int AttendeeId { get; set; }
    public int ContactPersonId { get; set; }
    public bool NewPerson { get; set; }
    public bool NewCompany { get; set; }
    public bool NewEvent { get; set; }
    public PersonEditDto? Person { get; set; }
    public Company? Company { get; set; }
    public EditEventDto? Event { get; set; }
    public Attendee? Attendee { get; set; }
    public PersonListDto? ContactPerson { get; set; }
}

public class DeviceProcessItem
{
    public string? ErrorMessage { get; set; }
    public string? InformationMessage { get; set; }
    /// <summary>
    /// Device, RegisterModel and PersonModel are set once in the constructor; they cannot be
    /// reassigned, only modified.
    /// </summary>
    public DeviceDto Device { get; }
    public SelfRegisterModel RegisterModel { get; }
    public DevicePersonModel PersonModel { get; }
    public DeviceProcessState CurrentStep { get; set; }
    public DeviceTargetAction TargetAction { get; set; }
    public Direction BookingDirection { get; set; }
    /// <summary>
    /// Stays invariant culture until a language is set.
    /// </summary>
    public CultureInfo UiCulture { get; set; } = CultureInfo.InvariantCulture;
    public int AttendeeTypeId { get; set; }
    /// <summary>
    /// Session timeout applies only when the device enables it and the current step is not one of
    /// StartScreen, LanguageSelect, Finish, Canceled or Error.
    /// </summary>
    public bool UseTimeout => Device.EnableTimeout &&
                              CurrentStep is not (DeviceProcessState.StartScreen or DeviceProcessState.LanguageSelect
                                  or DeviceProcessState.Finish or DeviceProcessState.Canceled or DeviceProcessState.Error);
    public bool NeedsSignature { get; set; }
    public string? SignatureData { get; set; }
    public IList<Document> Documents { get; set; } = [];
    /// <summary>
    /// Get-only; callers add to this list but cannot replace it.
    /// </summary>
    public IList<int> AcceptedDocuments { get; } = [];

    public DeviceProcessItem(DeviceDto device)
    {
        PersonModel = new DevicePersonModel();
        RegisterModel = new SelfRegisterModel();
        Device = device;
        CurrentStep = DeviceProcessState.LanguageSelect;
        AttendeeTypeId = device.AttendeeTypeId ?? 0;
    }
}
