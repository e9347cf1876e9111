/*
 * Three enumerations describing a device: the step of its process, the action it is asked to
 * perform, and whether it is available.
 */
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.TransferObjects;

public enum DeviceProcessState
{
    StartScreen,
    LanguageSelect,
    Register,
    Invitation,
    Badge,
    AttendeeType,
    ContactPerson,
    Documents,
    DataOverview,
    Signature,
    Finish,
    Canceled,
    Error,
}

public enum DeviceTargetAction
{
    Registration,
    CheckIn,
    CheckOut,
    Invitation,
    Signature,
    BadgeCode,
}

public enum DeviceStatus
{
    /// <summary>
    /// Available is value 0, so an unset status reads as available.
    /// </summary>
    [Display(Name="verfügbar")]
    Available,
    [Display(Name="belegt")]
    Busy,
}
