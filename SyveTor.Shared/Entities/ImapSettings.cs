#nullable enable

using System.ComponentModel;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities;

[PublicAPI]
public class ImapSettings
{
    public string? IcsImapServer { get; set; }

    /// <summary>
    /// Port 143 is the standard IMAP port, while IcsEnableSsl defaults to true; change both
    /// together when the server needs a different setup.
    /// </summary>
    [DefaultValue(143)]
    public int IcsImapPort { get; set; } = 143;

    public string IcsMailAddress { get; set; } = "inbox@example.com";

    public string? IcsUser { get; set; }

    /// <summary>
    /// Stored in plain text in this settings object.
    /// </summary>
    public string? IcsPass { get; set; }

    [DefaultValue(true)]
    public bool IcsEnableSsl { get; set; } = true;

    [DefaultValue(false)]
    public bool AllowAllSenders { get; set; }

    [DefaultValue(false)]
    public bool DeleteMailsAfterProcessing { get; set; }

    [DefaultValue(false)]
    public bool IcsNoAuth { get; set; }

    [DefaultValue(false)]
    public bool RunIcsService { get; set; }

    /// <summary>
    /// Gets or sets the interval in which the mail inbox is checked
    /// </summary>
    /// <value>A numeric value containing minutes</value>    
    [DefaultValue(5)]
    public int CheckInterval { get; set; } = 5;
}
