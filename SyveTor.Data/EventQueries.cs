/*
 * Builds composable database queries that list events and attendees as transfer objects, narrowed
 * by the caller's allowed locations and an optional free-text filter. Both methods apply the same
 * two filters in the same order and return an unexecuted IQueryable, so the SQL runs only when the
 * caller enumerates it. Callers can still add paging or sorting before execution.
 */
namespace SyveTor.Data;

using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;
using SyveTor.Data;
using SyveTor.Shared.Entities;

/// <summary>
/// defines the extension methods for IQueryable
/// </summary>
public static class EventQueries {

    /// <summary>
    /// Filters the event list.
    /// </summary>
    /// <returns>A query projecting the filtered events.</returns>
    public static IQueryable<EventListDto> GetEventList(
        this ApplicationDbContext context,
        EventFilter filter, IList<int> allowedLocations) {

        IQueryable<Event> eventsQuery = context.Events
            .Include(p => p.ContactPerson)
            .Include(p => p.AttendeeType)
            .Include(p => p.Location)
            .Include(p => p.Accesses)
            .Include(p => p.Attendees);

        // this creates a condition in the query which will be evaluated
        // on the db server side
        if (allowedLocations.Count > 0) {
            // An empty list means no location restriction, not "no locations"; for example, [3, 5]
            // keeps only events whose LocationId is 3 or 5.
            eventsQuery = eventsQuery.Where(p => allowedLocations.Contains(p.LocationId));
        }

        // Null, empty or whitespace-only text skips this filter entirely, so every event that
        // passed the location check is returned.
        if (!string.IsNullOrWhiteSpace(filter.FilterText)) {
            // Surrounding the text with % makes LIKE match it anywhere in a value; for example,
            // "ann" becomes "%ann%" and matches "Johanna".
            var filterText = $"%{filter.FilterText}%";
            // An event is kept when any one of its attendees matches by first or last name, or
            // when its description or either of its contact person's names matches.
            eventsQuery = eventsQuery
                .Where(p =>
                    p.Attendees.Any(a => EF.Functions.Like(a.FirstName, filterText) ||
                        EF.Functions.Like(a.LastName, filterText)) ||
                    EF.Functions.Like(p.Description, filterText) ||
                    EF.Functions.Like(p.ContactPerson.FirstName, filterText) ||
                    EF.Functions.Like(p.ContactPerson.LastName, filterText));
        }

        // HasAccesses is true when at least one of the event's accesses lists the event's own
        // attendee type among its attendee types.
        return eventsQuery.Select(p => new EventListDto {
            Id = p.Id,
            Description = p.Description,
            Status = p.Status,
            StartDate = p.StartDate,
            EndDate = p.EndDate,
            AttendeeTypeId = p.AttendeeType.Id,
            AttendeeTypeName = p.AttendeeType.Name,
            HasAccesses = p.Accesses.Any(a => a.AttendeeTypes.Any(a => a.Id == p.AttendeeType.Id)),
            ContactPersonId = p.ContactPersonId,
            ContactPersonFirstName = p.ContactPerson.FirstName,
            ContactPersonLastName = p.ContactPerson.LastName,
            LocationId = p.LocationId,
            LocationName = p.Location.Name
        });
    }

    /// <summary>
    /// Filters the attendee list.
    /// </summary>
    /// <returns>A query projecting the filtered attendees.</returns>
    public static IQueryable<AttendeeListDto> GetAttendeeList(
        this ApplicationDbContext context,
        EventFilter filter, IList<int> allowedLocations) {

        // Each attendee becomes one row, so an event with several attendees appears once per
        // attendee.
        IQueryable<Attendee> query = context.Attendees
            .Include(p => p.Event)
                .ThenInclude(p => p.ContactPerson)
            .Include(p => p.Event)
                .ThenInclude(p => p.Location)
            .Include(p => p.AttendeeType);

        // this creates a condition in the query which will be evaluated
        // on the db server side
        if (allowedLocations.Count > 0) {
            // Locations are checked through the attendee's event, because the location belongs to
            // the event.
            query = query.Where(p => allowedLocations.Contains(p.Event.LocationId));
        }

        // Unlike the event list, this matches only the attendee's own names, not the names of
        // other attendees of the same event.
        if (!string.IsNullOrWhiteSpace(filter.FilterText)) {
            var filterText = "%" + filter.FilterText + "%";
            query = query
                .Where(p =>
                    EF.Functions.Like(p.FirstName, filterText) ||
                    EF.Functions.Like(p.LastName, filterText) ||
                    EF.Functions.Like(p.Event.Description, filterText) ||
                    EF.Functions.Like(p.Event.ContactPerson.FirstName, filterText) ||
                    EF.Functions.Like(p.Event.ContactPerson.LastName, filterText));
        }

        // AttendanceState comes from the attendee's own Status, while EventStatus comes from the
        // event's Status.
        return query.Select(p => new AttendeeListDto {
            AttendeeId = p.Id,
            EventId = p.EventId,
            FirstName = p.FirstName,
            LastName = p.LastName,
            EventTitle = p.Event.Description,
            EventStatus = p.Event.Status,
            StartDate = p.Event.StartDate,
            EndDate = p.Event.EndDate,
            AttendeeTypeId = p.AttendeeTypeId,
            AttendeeTypeName = p.AttendeeType.Name,
            AttendanceState = p.Status,
            ContactPersonId = p.Event.ContactPersonId,
            ContactFirstName = p.Event.ContactPerson.FirstName,
            ContactLastName = p.Event.ContactPerson.LastName,
            LocationId = p.Event.LocationId,
            LocationName = p.Event.Location.Name
        });
    }
}
