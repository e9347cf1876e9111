/*
 * Flat row for listing one attendee: ids of the event, location, contact person and attendee type
 * beside their display names, the event's date range and status, and the attendee's attendance
 * state.
 */
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

public class AttendeeListDto
{
    public int AttendeeId { get; set; }
    public int EventId { get; set; }
    public int LocationId { get; set; }
    public int ContactPersonId { get; set; }
    public int AttendeeTypeId { get; set; }
    /// <summary>
    /// Name fields start as empty strings, not null.
    /// </summary>
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string AttendeeTypeName { get; set; } = "";
    public string EventTitle { get; set; } = "";
    public string ContactFirstName { get; set; } = "";
    public string ContactLastName { get; set; } = "";
    public string LocationName { get; set; } = "";
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public EventStatus EventStatus { get; set; }
    public AttendanceState AttendanceState { get; set; }
}
