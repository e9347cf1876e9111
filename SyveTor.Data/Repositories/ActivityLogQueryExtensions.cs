/*
 * Builds EF Core queries for an activity log. Lookup helpers fetch one attendee, person, company,
 * badge or event by id and project it into a small DTO. SaveAsync only inserts log entries.
 * ApplyFilter adds Where clauses to an ActivityEntry query and leaves ordering and execution to
 * the caller. Each lookup runs one query and throws when no row matches, because it ends in
 * FirstAsync.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects.Activity;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SyveTor.Data.Repositories;

public static class ActivityLogQueryExtensions
{
    public static async Task<ActivityAttendeeDto> GetAttendeeAsync(this DbSet<Attendee> source, int id, CancellationToken ct = default)
    {
        return await source.Where(p => p.Id == id)
            .Select(p => new ActivityAttendeeDto
            {
                Id = p.Id,
                FullName = p.FullName,
                CompanyName = p.CompanyName,
                EventId = p.EventId,
                PersonId = p.PersonId
            }).FirstAsync(ct);
    }

    public static async Task<ActivityPersonDto> GetPersonAsync(this DbSet<Person> source, int id, CancellationToken ct = default)
    {
        // CompanyName is read through the Company navigation inside the projection, so the person
        // and company name come back in a single query.
        return await source.Where(p => p.Id == id)
            .Include(p => p.Company)
            .Select(p => new ActivityPersonDto
            {
                Id = p.Id,
                FullName = p.FullName,
                CompanyName = p.Company.Name
            })
            .FirstAsync(ct);
    }

    public static async Task<ActivityCompanyDto> GetCompanyAsync(this DbSet<Company> source, int id, CancellationToken ct = default)
    {
        return await source.Where(p => p.Id == id)
            .Select(p => new ActivityCompanyDto
            {
                Id = p.Id,
                Name = p.Name
            })
            .FirstAsync(ct);
    }

    public static async Task<ActivityBadgeDto> GetBadgeAsync(this DbSet<Badge> source, int id, CancellationToken ct = default)
    {
        return await source.Where(p => p.Id == id)
            .Include(p => p.Attendee)
            .Select(p => new ActivityBadgeDto
            {
                Id = p.Id,
                ExternalBadgeRef = p.ExternalBadgeRef,
                ExternalPersonRef = p.ExternalPersonRef,
                AttendeeId = p.AttendeeId,
                PersonId = p.PersonId ?? p.Attendee.PersonId
            })
            .FirstAsync(ct);
    }

    public static async Task<ActivityEventDto> GetEventAsync(this DbSet<Event> source, int id, CancellationToken ct = default)
    {
        return await source.Where(p => p.Id == id)
            .Select(p => new ActivityEventDto
            {
                Id = p.Id,
                Description = p.Description,
                StartDate = p.StartDate
            })
            .FirstAsync(ct);
    }

    public static async Task<int> SaveAsync(this ApplicationDbContext context, ActivityEntry entry, CancellationToken ct = default)
    {
        // A positive Id marks an entry that already exists, so rejecting it keeps the log
        // append-only. The return value is the number of rows written.
        if (entry.Id > 0)
        {
            throw new NotSupportedException("Updating of activity entries is not permitted.");
        }
        context.Add(entry);
        return await context.SaveChangesAsync(ct);
    }

    public static IQueryable<ActivityEntry> ApplyFilter(this IQueryable<ActivityEntry> query, ActivityLogFilter filter)
    {
        if (filter.StartDate.HasValue)
        {
            // Both bounds compare calendar dates and are inclusive, so an EndDate of 5 March at
            // 00:00 still keeps an entry from 23:59 that day.
            var start = filter.StartDate.Value.Date;
            query = query.Where(p => p.DateTime.Date >= start);
        }

        if (filter.EndDate.HasValue)
        {
            var end = filter.EndDate.Value.Date;
            query = query.Where(p => p.DateTime.Date <= end);
        }

        if (filter.Activity.HasValue)
        {
            query = query.Where(p => p.Action == filter.Activity);
        }

        // An Attendee type with a reference matches entries about that attendee, plus any entry
        // whose PersonId equals the reference. Because && binds tighter than ||, the PersonId test
        // stands alone. With reference 12, both (Attendee, 12) and an entry with PersonId 12
        // match.
        if (filter != null && filter.ObjectReference.HasValue && filter.ObjectType is ObjectType.Attendee)
        {
            query = query.Where(p => p.ObjectType == filter.ObjectType && p.ObjectReferenceId == filter.ObjectReference 
                || p.PersonId == filter.ObjectReference);
        }
        else
        {
            // For other cases, type and reference are applied separately, each only when set.
            if (filter.ObjectType.HasValue)
            {
                query = query.Where(p => p.ObjectType == filter.ObjectType);
            }

            if (filter.ObjectReference.HasValue)
            {
                query = query.Where(p => p.ObjectReferenceId == filter.ObjectReference);
            }
        }

        // Whitespace-only text adds no filter; otherwise a substring of Message, PersonName or
        // Executor is enough for a match.
        if (!string.IsNullOrWhiteSpace(filter.FilterText))
        {
            query = query.Where(p => p.Message.Contains(filter.FilterText)
            || p.PersonName!.Contains(filter.FilterText)
            || p.Executor!.Contains(filter.FilterText));
        }

        return query;
    }
}
