/*
 * Loads events and attendee types into EditEventDto objects for an edit form and writes an edited
 * DTO back as an Event. Each public method opens its own short-lived context from the factory and
 * disposes it on return, so no tracked state carries over between calls. On save, the DTO is
 * applied to a tracked entity, related entities are adjusted, and GetChangeType reads the change
 * tracker before SaveChangesAsync. The caller gets an EventChangeState describing what changed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Data.Repositories;

public class EventEditRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory = contextFactory;

    /// <summary>
    /// Builds an empty edit DTO for a location. If no attendee type is given, it takes the first
    /// type bound to that location or to no location. The DTO is pre-filled with that type's
    /// accesses, each marked locked.
    /// </summary>
    public async Task<EditEventDto> CreateEditDtoWithLocation(int locationId, int attendeeTypeId = 0, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);

        if (attendeeTypeId <= 0)
        {
            try
            {
                // FirstAsync throws InvalidOperationException when nothing matches, which is
                // rethrown as a ServiceException for the user.
                attendeeTypeId = await context.AttendeeTypes.Where(p => p.LocationId == locationId || p.LocationId == null).Select(p => p.Id).FirstAsync(ct);
            }
            catch (InvalidOperationException)
            {
                throw new ServiceException("Es wurde kein Besuchertyp gefunden. Prüfen Sie die Einstellungen.");
            }
        }

        List<SelectAccessDto> data = await context.AttendeeTypes
            .Include(p => p.Accesses)
            .Where(p => p.Id == attendeeTypeId)
            .SelectMany(p => p.Accesses).Select(p => new SelectAccessDto
            {
                Id = p.Id,
                Name = p.Name,
                LocationId = p.LocationId ?? 0,
                ShortName = p.RefNo,
                IsLocked = true
            }).ToListAsync(ct);

        return new EditEventDto()
        {
            AttendeeTypeId = attendeeTypeId,
            LocationId = locationId,
            Accesses = data
        };
    }

    public async Task<EditEventDto> CreateEditDto(int id, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);

        EditEventDto? data;
        // AsSplitQuery loads Accesses and Attendees in separate SQL queries instead of one joined
        // result that repeats event rows.
        data = await context.Events.Include(p => p.Accesses)
            .Include(p => p.Attendees)
            .Where(p => p.Id == id)
            .Select(p => new EditEventDto(p))
            .AsSplitQuery()
            .FirstOrDefaultAsync(ct);

        return data!;
    }

    /// <summary>
    /// Looks an event up by its external UID. If none exists, it returns a new DTO marked as
    /// ICS-sourced, with the default attendee type and location.
    /// </summary>
    public async Task<EditEventDto> CreateEditDto(string eventEntryUid, CancellationToken ct)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);

        EditEventDto? data;
        data = await context.Events
            .Include(p => p.Accesses)
            .Include(p => p.Attendees)
            .Where(p => p.ExtUid == eventEntryUid)
            .Select(p => new EditEventDto(p))
            .AsSplitQuery()
            .FirstOrDefaultAsync(ct);

        if (data == null)
        {
            data = new EditEventDto();
            data.Source = Shared.Enums.EventSource.Ics;
            // FirstAsync throws if no attendee type or location is flagged as default.
            data.AttendeeTypeId = await context.AttendeeTypes.Where(p => p.IsDefault).Select(p => p.Id).FirstAsync(ct);
            data.LocationId = await context.Locations.Where(p => p.IsDefault).Select(p => p.Id).FirstAsync(ct);
        }
        return data;
    }

    /// <summary>
    /// A positive id updates that event and throws if it does not exist. Otherwise a new Event is
    /// added. Returns the stored Id and the detected changes.
    /// </summary>
    public async Task<(int, EventChangeState)> SaveEditDto(int id, EditEventDto data, string userName, CancellationToken ct = default)
    {
        Event value = new Event();

        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);

        // only update mode
        if (id > 0)
        {
            value = await context.Events.Include(p => p.Accesses).Include(p => p.Attendees).AsSplitQuery().Where(p => p.Id == id).FirstAsync(ct);
        }
        else
        {
            context.Add(value);
        }

        EditEventDto.CopyTo(data, value);

        // Long descriptions are cut to 50 characters. For example, a 60-character text becomes its
        // first 47 characters plus "...".
        if (value.Description?.Length > 50)
        {
            value.Description = value.Description.Substring(0, 47) + "...";
        }
        // Keeps every attendee's type aligned with the event's attendee type.
        foreach (Attendee attendee in value.Attendees.Where(attendee => attendee.AttendeeTypeId != value.AttendeeTypeId))
        {
            attendee.AttendeeTypeId = value.AttendeeTypeId;
        }

        // Access entries reached through the event are set to Unchanged, so SaveChangesAsync does
        // not insert or update the Access rows themselves.
        foreach (var accessEntry in context.ChangeTracker
            .Entries<Access>())
            accessEntry.State = EntityState.Unchanged;

        foreach (EntityEntry<Attendee> attendeeEntry in context.ChangeTracker.Entries<Attendee>())
        {
            if (attendeeEntry.State == EntityState.Deleted)
            {
                // ExecuteDeleteAsync runs immediately against the database, ahead of
                // SaveChangesAsync. It removes only the non-reusable badges of attendees being
                // deleted.
                await context.Badges.Where(p => !p.IsReusable && p.AttendeeId == attendeeEntry.Entity.Id).ExecuteDeleteAsync(ct);
            }
        }

        // Must run before SaveChangesAsync, because saving accepts all changes and clears the
        // IsModified flags it reads.
        var changes = GetChangeType(context, value);
        if (value.Source != Shared.Enums.EventSource.Ics)
        {
            if (changes.IsTimeChanged || changes.IsAttendeeChanged)
            {
                // For events not imported from ICS, a time or attendee change raises the sequence,
                // for example 3 to 4. The value is written to both the DTO and the already-copied
                // entity.
                data.IcsSequence++;
                value.IcsSequence = data.IcsSequence;
            }
        }
        await context.SaveChangesAsync(userName, ct);

        // Fills the DTO's person references after saving, for the caller's use. FindAsync checks
        // tracked entities before querying.
        if (data.ContactPerson == null)
        {
            data.ContactPerson = await context.Persons.FindAsync(data.ContactPersonId);
        }

        foreach (var item in data.Attendees)
        {
            if (item.Person == null)
            {
                item.Person = await context.Persons.FindAsync(item.PersonId);
            }
        }

        return (value.Id, changes);
    }

    /// <summary>
    /// Flags describing what a save changed. The implicit bool conversion lets callers test a state
    /// directly for any update.
    /// </summary>
    public struct EventChangeState
    {
        public EventChangeState()
        {
            IsStateChanged = false;
            IsTimeChanged = false;
            IsAccessChanged = false;
            IsAttendeeChanged = false;
            IsNewEvent = false;
        }

        public bool IsStateChanged { get; set; }
        public bool IsTimeChanged { get; set; }
        public bool IsAccessChanged { get; set; }
        public bool IsAttendeeChanged { get; set; }
        public bool IsNewEvent { get; set; }

        public readonly bool HasUpdates => IsStateChanged || IsTimeChanged || IsAccessChanged || IsNewEvent || IsAttendeeChanged;

        public static implicit operator bool(EventChangeState state) => state.HasUpdates;
    }

    private static EventChangeState GetChangeType(ApplicationDbContext context, Event value)
    {
        EventChangeState state = new();

        // An Id below 1 means the event has not been stored yet. In that case only IsNewEvent is
        // reported and no other checks run.
        if (value.Id < 1)
        {
            state.IsNewEvent = true;
            return state;
        }

        var eventEntry = context.Entry(value);

        if (eventEntry.Property(p => p.StartDate).IsModified)
        {
            state.IsTimeChanged = true;

        }

        if (eventEntry.Property(p => p.EndDate).IsModified)
        {
            state.IsTimeChanged = true;
        }

        if (eventEntry.Collection(p => p.Attendees).IsModified)
        {
            state.IsAttendeeChanged = true;
        }

        if (eventEntry.Collection(p => p.Accesses).IsModified)
        {
            state.IsAttendeeChanged = true;
        }

        // Only moves between the active statuses (Created, Prepared) and the inactive ones
        // (Postponed, Cancelled), in either direction, count as a state change. For example,
        // Created to Cancelled is flagged, but Created to Prepared is not.
        var statusProperty = eventEntry.Property(p => p.Status);
        if (statusProperty.IsModified)
        {
            var statusOriginal = statusProperty.OriginalValue;
            var statusCurrent = statusProperty.CurrentValue;

            if ((statusCurrent == EventStatus.Cancelled
                || statusCurrent == EventStatus.Postponed)
                && (statusOriginal == EventStatus.Prepared
                || statusOriginal == EventStatus.Created))
            {
                state.IsStateChanged = true;
            }

            if ((statusCurrent == EventStatus.Created
                || statusCurrent == EventStatus.Prepared)
                && (statusOriginal == EventStatus.Postponed
                || statusOriginal == EventStatus.Cancelled))
            {
                state.IsStateChanged = true;
            }
        }
        return state;
    }
}
