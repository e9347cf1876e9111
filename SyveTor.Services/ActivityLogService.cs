/*
 * Writes audit entries (ActivityEntry rows) for attendees, persons, companies, badges, events and
 * users. Each method opens its own context from the factory and disposes it when done, so calls
 * share no tracked state. Most methods load the referenced row first and copy its names into the
 * entry, so the log stays readable without joins. A non-blank message is attached, and the int
 * that SaveAsync yields is returned. Badge entries are not stored under their own type: they are
 * passed on to the attendee or person method.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using Task = System.Threading.Tasks.Task;

namespace SyveTor.Services;

public class ActivityLogService(IDbContextFactory<ApplicationDbContext> contextFactory)
{
    /// <summary>
    /// Attendee entries are filed as event entries: ObjectReferenceId is the attendee's EventId,
    /// and PersonId keeps the link to the person.
    /// </summary>
    public async Task<int> AddAttendeeEntryAsync(int id, Activity activity, string userName, string? message = null, CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);
        var attendee = await context.Attendees.GetAttendeeAsync(id, ct);
        var entry = new ActivityEntry
        {
            Action = activity,
            ObjectType = ObjectType.Event,
            PersonName = attendee.FullName,
            CompanyName = attendee.CompanyName,
            Executor = userName,
            ObjectReferenceId = attendee.EventId,
            PersonId = attendee.PersonId
        };
        // Null, empty or whitespace-only messages leave Message unset.
        if (!string.IsNullOrWhiteSpace(message)) entry.Message = message;
        return await context.SaveAsync(entry, ct);
    }

    /// <summary>
    /// Both ObjectReferenceId and PersonId hold the person's own Id.
    /// </summary>
    public async Task<int> AddPersonEntryAsync(int id, Activity activity, string userName, string? message = null, CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);
        var person = await context.Persons.GetPersonAsync(id, ct);
        var entry = new ActivityEntry
        {
            Action = activity,
            ObjectType = ObjectType.Person,
            PersonName = person.FullName,
            CompanyName = person.CompanyName,
            Executor = userName,
            ObjectReferenceId = person.Id,
            PersonId = person.Id
        };

        if (!string.IsNullOrWhiteSpace(message)) entry.Message = message;

        return await context.SaveAsync(entry, ct);
    }

    /// <summary>
    /// Unlike the other methods, message has no default here, but blank values are still dropped;
    /// no person name is set.
    /// </summary>
    public async Task<int> AddCompanyEntryAsync(int id, Activity activity, string userName,
        string message,
        CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);
        var company = await context.Companies.GetCompanyAsync(id, ct);

        var entry = new ActivityEntry
        {
            Action = activity,
            ObjectType = ObjectType.Company,
            CompanyName = company.Name,
            Executor = userName,
            ObjectReferenceId = company.Id
        };

        if (!string.IsNullOrWhiteSpace(message)) entry.Message = message;

        return await context.SaveAsync(entry, ct);
    }

    /// <summary>
    /// Resolves the badge, builds a default message, then delegates, so the entry is stored as an
    /// attendee or person entry.
    /// </summary>
    public async Task<int> AddBadgeEntryAsync(int id, Activity activity, string userName, string? message = null,
        CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);
        var badge = await context.Badges.GetBadgeAsync(id, ct);


        // A default message is built only when the caller passed null. An empty string is kept and
        // later dropped as blank. With ExternalBadgeRef "B7" and no person ref, the message is
        // "Badge-Ref.: B7, Person-Ref.: ".
        if (message == null)
        {
            if (!string.IsNullOrEmpty(badge.ExternalBadgeRef) || !string.IsNullOrEmpty(badge.ExternalPersonRef))
                message = "Badge-Ref.: " + badge.ExternalBadgeRef +
                          ", Person-Ref.: " + badge.ExternalPersonRef;
        }

        // An attendee link takes precedence over a person link.
        if (badge.AttendeeId.HasValue) return await AddAttendeeEntryAsync(badge.AttendeeId.Value, activity, userName, message, ct);

        if (badge.PersonId.HasValue) return await AddPersonEntryAsync(badge.PersonId.Value, activity, userName, message, ct);
        
        // A badge with neither link cannot be logged and raises an exception.
        throw new InvalidOperationException("While adding an archive entry, the supplied badge " +
                                            $"{{id: {badge.Id}}} had no Person or Attendee assigned!");
    }

    public async Task<int> AddEventEntryAsync(int eventId, Activity activity, string userName,
        string? message = null,
        CancellationToken ct = default)
    {
        // Ids below 1 are rejected before any context is opened.
        if (eventId < 1) throw new InvalidDataException("Die Event-ID ist ungültig");

        await using var context = await contextFactory.CreateDbContextAsync(ct);
        var evt = await context.Events.GetEventAsync(eventId, ct);

        // Event entries reuse the person and company columns: the description and "Termin "
        // followed by the start date in the current culture's general short format.
        var entry = new ActivityEntry
        {
            Action = activity,
            ObjectType = ObjectType.Event,
            PersonName = evt.Description,
            CompanyName = $"Termin {evt.StartDate:g}",
            Executor = userName,
            ObjectReferenceId = eventId
        };

        if (!string.IsNullOrWhiteSpace(message)) entry.Message = message;

        return await context.SaveAsync(entry, ct);
    }

    /// <summary>
    /// Takes the entity itself instead of an id and does no database lookup; Action is always
    /// Delete.
    /// </summary>
    public async Task<int> AddEventDeleteEntryAsync(Event? value, string userName, string? message = null,
        CancellationToken ct = default)
    {
        if (value == null) throw new InvalidDataException("Das Event ist ungültig");

        await using var context = await contextFactory.CreateDbContextAsync(ct);


        var entry = new ActivityEntry
        {
            Action = Activity.Delete,
            ObjectType = ObjectType.Event,
            PersonName = value.Description,
            CompanyName = $"Termin {value.StartDate:g}",
            Executor = userName,
            ObjectReferenceId = value.Id
        };

        if (!string.IsNullOrWhiteSpace(message)) entry.Message = message;

        return await context.SaveAsync(entry, ct);
    }

    /// <summary>
    /// The value argument is stored as Executor; nothing is looked up, and the context is opened
    /// only for the save.
    /// </summary>
    public async Task<int> AddUserEntryAsync(string value, Activity activity, string userName,
        string? message = null, CancellationToken ct = default)
    {
        var entry = new ActivityEntry
        {
            Action = activity,
            ObjectType = ObjectType.User,
            Executor = value
        };

        if (!string.IsNullOrWhiteSpace(message)) entry.Message = message;
        await using var context = await contextFactory.CreateDbContextAsync(ct);
        return await context.SaveAsync(entry, ct);
    }
}
