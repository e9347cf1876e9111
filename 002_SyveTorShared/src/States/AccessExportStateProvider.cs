namespace SyveTor.Shared.States;

/// <summary>
/// Adds nothing to the base class. It exists as a separate type for the access export service.
/// </summary>
public sealed class AccessExportStateProvider : HostedServiceStateProviderBase
{
    
}
