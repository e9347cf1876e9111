/*
 * Event row with a description and an optional start date.
 */
namespace SyveTor.Shared.TransferObjects.Activity;

public class ActivityEventDto : BaseDto
{
    public string Description { get; set; }
    public DateTime? StartDate { get; set; }
}
