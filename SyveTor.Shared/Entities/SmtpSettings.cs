/*
 * Outgoing mail server settings: a host, a port that defaults to 25, credentials with a NoAuth
 * switch, sender fields, an optional Bcc and footer, and SSL, which is on by default.
 */
#nullable enable

using System.ComponentModel;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities;

[PublicAPI]
public class SmtpSettings
{
    public string? SmtpServer { get; set; }

    [DefaultValue(25)]
    public int SmtpPort { get; set; } = 25;

    [DefaultValue(false)]
    public bool NoAuth { get; set; }

    public string? User { get; set; }

    public string? Pass { get; set; }

    public string? From { get; set; }

    public string? FromName { get; set; }

    public string? Bcc { get; set; }

    [DefaultValue(true)]
    public bool EnableSsl { get; set; } = true;

    public string? Footer { get; set; }

    public string? EvacuateMailAddress { get; set; }

    /// <summary>
    /// Marked obsolete, like DocumentType.CovidCheck.
    /// </summary>
    [System.Obsolete]
    public string? CovidMailAddress { get; set; }
}
