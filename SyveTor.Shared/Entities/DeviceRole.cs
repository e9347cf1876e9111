/*
 * Tablet roles with German display names. SignatureDevice has the value 0 and is the default.
 */
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities;

[PublicAPI]
public enum DeviceRole
{
    [Display(Name = "Unterschriften Tablet")]
    SignatureDevice,

    [Display(Name = "Self Checkin Tablet")]
    SelfCheckin
}
