/*
 * Holds the last and next clean-up run times alongside the base hosted-service state.
 */
namespace SyveTor.Shared.States;

public class CleanUpStateProvider : HostedServiceStateProviderBase
{
    public DateTime LastRun { get; set; }
    public DateTime NextRun { get; set; }
}
