namespace SyveTor.Shared.States;

/// <summary>
/// Holds the error of the access export service's last failed job (null after a job succeeds).
/// </summary>
public sealed class AccessExportStateProvider : HostedServiceStateProviderBase
{
    public string? LastError { get; set; }
}
