/*
 * Badge row holding external badge and person references, plus optional links to a person id or an
 * attendee id.
 */
namespace SyveTor.Shared.TransferObjects.Activity;

public class ActivityBadgeDto : BaseDto
{
    public string ExternalBadgeRef { get; set; }

    public string ExternalPersonRef { get; set; }

    public int? PersonId { get; set; }

    public int? AttendeeId { get; set; }
}
