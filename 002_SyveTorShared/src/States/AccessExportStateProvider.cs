namespace SyveTor.Shared.States;

/// <summary>
/// Holds the time of the last export run of the access export service and the error of its last failed job
/// (null after a job succeeds).
/// </summary>
public sealed class AccessExportStateProvider : HostedServiceStateProviderBase
{
    public DateTime LastExport { get; set; }
    public string? LastError { get; set; }
}
