/*
 * Reads, filters and changes event records through Entity Framework Core. Each instance method
 * creates its own context from the injected factory and disposes it before returning. No tracked
 * state survives between calls, and any entity returned is detached, carrying only the navigations
 * it included. Lookups that use First throw when no event matches, while others return null or
 * zero. ApplyFilter only composes a query; the caller supplies the context and runs it.
 */
using Mapster;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data.Helpers;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.TransferObjects;
using System.Linq.Expressions;

namespace SyveTor.Data.Repositories
{
    public class EventRepository
    {
        /// <summary>
        /// Because a context is created per call, concurrent calls on this repository never share a
        /// context.
        /// </summary>
        private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

        public EventRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
        {
            _contextFactory = contextFactory;
        }

        public async Task<EventPresenceDto> GetPresenceDtoAsync(int attendeeEventId, CancellationToken ct = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(ct);

            // FirstAsync throws InvalidOperationException when no event has this id.
            return await context.Events
                .Include(p => p.ContactPerson)
                .Where(p => p.Id == attendeeEventId)
                .Select(p => new EventPresenceDto(p))
                .FirstAsync(ct);
        }

        public int GetAttendeeTypeId(int attendeeEventId)
        {
            using ApplicationDbContext context = _contextFactory.CreateDbContext();
            // Synchronous counterpart of the lookups above; First throws when the id is unknown.
            return context.Events.Where(p => p.Id == attendeeEventId).Select(p => p.AttendeeTypeId).First();
        }

        public async Task<EventListDto?> GetListDto(int id, CancellationToken ct = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(ct);
            Event? entity = await context.Events
                .Include(a => a.ContactPerson)
                .Include(a => a.Location)
                .Include(a => a.AttendeeType)
                .Include(a => a.Accesses)
                .Where(p => p.Id == id)
                .FirstOrDefaultAsync(ct);
            // Loads every active free-field definition, not only those of this event;
            // PopulateFreeFields pairs them with the entity's values on the DTO.
            List<EventFreeField> fields = await context.EventFreeFields
                .Where(p => p.IsActive && p.IsFreeField)
                .ToListAsync(ct);

            EventListDto eventListDto = new(entity);
            FreeFieldUtils.PopulateFreeFields(fields, entity, eventListDto);
            return eventListDto;
        }

        public async Task<string> GetContactNameAsync(int eventId, CancellationToken ct = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(ct);

            // Throws rather than returning null when the event does not exist.
            return await context.Events
                .Include(p => p.ContactPerson)
                .Where(p => p.Id == eventId)
                .Select(p => p.ContactPerson.FullName)
                .FirstAsync(ct);

        }

        public async Task<int> DeleteAsync(int id, CancellationToken ct = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(ct);

            // ExecuteDeleteAsync issues a single DELETE in the database without loading or
            // tracking the row, so no SaveChanges is needed; it returns the affected row count, 0
            // for an unknown id.
            return await context.Events
                .Where(p => p.Id == id)
                .ExecuteDeleteAsync(ct);
        }

        public async Task<int> CountPresentPersonsAsync(int id, CancellationToken ct = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(ct);
            // After filtering to one status, grouping yields at most one group, whose count is the
            // number present. With 3 present and 2 absent attendees, the result is 3. With none
            // present there is no group, and FirstOrDefault returns 0.
            return await context.Attendees.
                Where(p => p.EventId == id &&
                            p.Status == AttendanceState.Present)
                .GroupBy(p => p.Status)
                .Select(p => p.Count())
                .FirstOrDefaultAsync(ct);
        }

        public async Task<IEnumerable<int>> GetAttendeeIdsAsync(int id, CancellationToken ct = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(ct);
            return await context.Attendees
                .Where(p => p.EventId == id)
                .Select(p => p.Id)
                .ToListAsync(ct);
        }

        public async Task<Event> GetEventAsync(int id, CancellationToken ct)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(ct);
            // The includes load attendees and accesses now, because lazy navigation cannot work
            // once the context is disposed.
            return await context.Events
                .Include(a => a.ContactPerson)
                .Include(a => a.Attendees)
                .Include(a => a.Accesses)
                .Where(a => a.Id == id)
                .FirstAsync(ct);
        }


        public async Task<EditEventDto?> GetEditDtoByPerson(int personId, Direction direction, CancellationToken ct)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(ct);
            // Picks an event the person attends that is running today: it ends today or later and
            // starts before tomorrow at midnight. An event from yesterday to tomorrow qualifies;
            // one starting tomorrow at 09:00 does not. Among several, the latest start wins.
            // Mapster maps the result inside the query.
            return await context.Events
                .Include(p => p.Attendees)
                .Include(p => p.ContactPerson)
                .Where(p => p.Attendees.Any(a => a.PersonId == personId)
                    && p.EndDate >= DateTime.Today
                    && p.StartDate < DateTime.Today.AddDays(1))
                .OrderByDescending(p => p.StartDate)
                .ProjectToType<EditEventDto>()
                .FirstOrDefaultAsync(ct);
        }

        public async Task<EditEventDto?> GetEditDtoByAttendee(int attendeeId, CancellationToken ct)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(ct);
            // No ordering is applied, so if several events contained the attendee, the database
            // decides which one comes first.
            return await context.Events
                .Include(p => p.Attendees)
                .Include(p => p.ContactPerson)
                .Where(p => p.Attendees.Any(a => a.Id == attendeeId))
                .ProjectToType<EditEventDto>()
                .FirstOrDefaultAsync(ct);
        }

        public async Task<IList<Event>> LoadOlderThanAsync(int days, CancellationToken ct = default)
        {
            await using var context = await _contextFactory.CreateDbContextAsync(ct);
            // Keeps events where no attendee is Present and the end date is at least the given
            // number of days in the past. DateDiffDay counts crossed day boundaries rather than
            // elapsed 24-hour periods. An event ending at 23:00 yesterday already counts as 1 day
            // old at 00:30 today.
            IQueryable<Event> query = context.Events
                .Include(a => a.Attendees)
                .Where(p => !p.Attendees.Any(p2 => p2.Status == AttendanceState.Present) &&
                            EF.Functions.DateDiffDay(p.EndDate, DateTime.Now) >= days);
            return query.ToList();
        }

        public async Task SetStatusAsync(int id, EventStatus status)
        {
            await using var context = await _contextFactory.CreateDbContextAsync();
            // The entity is tracked, so the status change is detected; an unknown id does nothing.
            Event? entity = await context.Events.FirstOrDefaultAsync(a => a.Id == id);
            if (entity != null)
            {
                entity.Status = status;
                // Update marks the whole entity as modified, so every column is written, not only
                // Status.
                context.Update(entity);
                await context.SaveChangesAsync();
            }
        }

        public static IQueryable<Event> ApplyFilter(ApplicationDbContext context, IQueryable<Event> query, EventFilter filter)
        {
            if (!string.IsNullOrWhiteSpace(filter.FilterText))
            {
                // This subquery is not executed here; it becomes part of the outer query's SQL
                // when that query runs.
                IQueryable<int> matchingEventIds = context.Attendees
                    .Where(p => (p.FirstName + " " + p.LastName).Contains(filter.FilterText))
                    .Select(p => p.EventId);
                // An event matches if an attendee's "First Last" name, the description, or the
                // contact person's full name contains the text.
                query = query.Where(p => matchingEventIds.Contains(p.Id) ||
                                    p.Description.Contains(filter.FilterText) ||
                                    (p.ContactPerson.FirstName + " " + p.ContactPerson.LastName)
                                    .Contains(filter.FilterText));
            }
            switch (filter.DateFilterMode)
            {
                case DateFilterMode.Day:
                    // Day mode keeps events overlapping that day: an event from the 3rd to the 5th
                    // matches a filter date of the 4th.
                    query = query.Where(p => p.StartDate.Date <= filter.StartDate && p.EndDate.Date >= filter.StartDate);
                    break;
                case DateFilterMode.Week:
                    DateTime startOfWeek = DateTimeHelper.FirstDateOfWeek(filter.Year, filter.WeekNumber);
                    DateTime endOfWeek = DateTimeHelper.LastDateOfWeek(filter.Year, filter.WeekNumber);
                    // Week mode also matches by overlap, so events only partly inside the week are
                    // kept.
                    query = query.Where(p => p.StartDate.Date <= endOfWeek && p.EndDate.Date >= startOfWeek);
                    break;
                case DateFilterMode.TimeSpan:
                    // Unlike Day and Week, this mode requires the event to lie entirely within the
                    // range. For the range 1st–10th, an event from the 9th to the 12th is
                    // excluded.
                    query = query.Where(p => p.StartDate.Date >= filter.StartDate && p.EndDate.Date <= filter.EndDate);
                    break;
                case DateFilterMode.All:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(filter.DateFilterMode));
            }
            // A LocationId of 0 or less means no location filter.
            if (filter.LocationId > 0)
                query = query.Where(p => p.LocationId == filter.LocationId);
            // A null status leaves events of every status.
            if (filter.Status.HasValue)
                query = query.Where(p => p.Status == filter.Status);
            return query;
        }




    }
}
