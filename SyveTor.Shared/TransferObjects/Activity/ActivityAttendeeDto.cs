/*
 * Attendee row with name, company and event id, plus an optional person link.
 */
namespace SyveTor.Shared.TransferObjects.Activity;

public class ActivityAttendeeDto : BaseDto
{
    public string FullName { get; set; }
    public string CompanyName { get; set; }
    public int EventId { get; set; }
    public int? PersonId { get; set; }
}
