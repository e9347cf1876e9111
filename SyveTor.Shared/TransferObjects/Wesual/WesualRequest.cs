/*
 * Request settings with a lead time and a follow-up time in minutes, defaulting to 15 and 5.
 */
using System.ComponentModel;

namespace SyveTor.Shared.TransferObjects.Wesual;

public class WesualRequest
{
    [Description("Time in minutes before an event starts.")]
    public int LeadTime { get; set; } = 15;

    [Description("Time in minutes after an event started.")]
    public int FollowUpTime { get; set; } = 5;
}
