#nullable enable

using System;
using System.ComponentModel;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities;

[PublicAPI]
public class AccessSettings
{
    [DefaultValue(false)]
    public bool PeriodicImportActive { get; set; }

    [DefaultValue(false)]
    public bool ExportActive { get; set; }

    [DefaultValue(false)]
    public bool ExportNames { get; set; }

    /// <summary>
    /// Prefix used to flag attendees in the access-control system.
    /// </summary>
    [DefaultValue("BES_")]
    public string AttendeeFlag { get; set; } = "BES_";

    [DefaultValue(false)]
    public bool PermissionOnlyPresent { get; set; }


    /// <summary>
    /// Default values point to a local access-control service on port 7700.
    /// </summary>
    [DefaultValue("127.0.0.1")]
    public string SaltoHost { get; set; } = "127.0.0.1";

    [DefaultValue(7700)]
    public int SaltoPort { get; set; } = 7700;

    public string? ActivationCode { get; set; }

    /// <summary>
    /// Persons imported by with access control system are
    /// automatically allowed to host a meeting.
    /// </summary>
    [DefaultValue(true)]
    public bool ImportedCanHost { get; set; } = true;

    /// <summary>
    /// Defines the time of day when the periodic import or export processes start.
    /// </summary>
    public TimeSpan StartTime { get; set; } = TimeSpan.Zero;
}
