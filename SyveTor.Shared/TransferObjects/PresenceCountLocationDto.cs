using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// Present and expected visitor counts of one location for the home page.
/// </summary>
public class PresenceCountLocationDto
{
    public int LocationId { get; set; }
    public Location? Location { get; set; }
    public int PresentCount { get; set; }
    public int ExpectedCount { get; set; }
    public int ExpectedTomorrowCount { get; set; }
    public int ExpectedWeekCount { get; set; }
}
