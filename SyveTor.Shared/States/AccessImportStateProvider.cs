/*
 * Holds the last and next import times on top of the hosted-service state base.
 */
namespace SyveTor.Shared.States;

public class AccessImportStateProvider : HostedServiceStateProviderBase
{
    public DateTime LastImport { get; set; }
    public DateTime NextImport { get; set; }
}
