/*
 * Reads, writes and deletes Badge rows through Entity Framework Core. Each method that touches the
 * database opens a fresh ApplicationDbContext from the injected factory and disposes it before
 * returning, so no context or tracking state is shared between calls. Lookups come in two kinds:
 * FirstAsync-based ones throw when no row matches, while FirstOrDefault-based ones return 0 or
 * null instead. Deletes run as single set-based statements that skip the change tracker, whereas
 * SaveEditDto goes through the tracker and SaveChangesAsync. ApplyFilter only composes a query for
 * the caller to run.
 */
using System.IO;
using Mapster;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;
using Microsoft.EntityFrameworkCore;

namespace SyveTor.Data.Repositories;

public class BadgeRepository
{
    /// <summary>
    /// Because this is a factory rather than one context, each call gets its own short-lived
    /// context and concurrent calls on one repository instance never share a context.
    /// </summary>
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

    public BadgeRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    #region GetRecord

    public async Task<bool> AnyAsync(string extBadgeRef, string extPersonRef, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        // Both external references must match; a badge matching only one of them does not count.
        return await context.Badges.AnyAsync(a => a.ExternalPersonRef == extPersonRef && 
                                       a.ExternalBadgeRef == extBadgeRef, cancellationToken: ct);
        
    }
    
    public async Task<bool> AnyAsync(int attendeeId , CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        // True when at least one badge points at this attendee.
        return await context.Badges.Where(p => p.AttendeeId == attendeeId).AnyAsync(cancellationToken: ct);
        
    }
    
    public async Task<bool> AnyAsync(string badgeNo , CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        // The single string is tried against both the badge number and the external badge
        // reference, so a value found in either column returns true. With one string argument this
        // overload is chosen; two strings select the reference-pair overload above.
        return await context.Badges.AnyAsync(a => a.BadgeNumber == badgeNo || 
                                                  a.ExternalBadgeRef == badgeNo, cancellationToken: ct);
        
    }
    #endregion

    #region SaveData
    public async Task<EditBadgeDto> CreateEditDto(int id, CancellationToken ct = default)
    {
        EditBadgeDto model;
        
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        
        
        {
            // FirstAsync throws if no badge has this id.
            model = await context.Badges.Where(p => p.Id == id)
                .Select(p => new EditBadgeDto(p))
                .FirstAsync(ct);
        };
        
        return model;
    }
    
    public async Task<int> SaveEditDto(int id, EditBadgeDto data, CancellationToken ct = default)
    {
        // Starts as a new badge and is replaced by the loaded one when id is positive.
        Badge? entity = new();
        
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        // A positive id means update: the tracked badge is loaded, and FirstAsync throws if it is
        // gone. Zero or negative means insert: the new entity is added so that SaveChangesAsync
        // inserts it.
        if (id > 0)
            entity = await context.Badges.Where(p=> p.Id == id )
                .FirstAsync(ct);
        else
            context.Add(entity);

        // Copying after Add still saves the copied values, because an added entity's values are
        // read at save time, not when Add runs.
        EditBadgeDto.CopyTo(data, entity);
        
        
        await context.SaveChangesAsync(ct);
        // entity.Id is read after the save, so on insert the key set during saving flows back into
        // data.Id as well as into the return value.
        return data.Id = entity.Id;
    }

    public async Task<int> DeleteAsync(int id, CancellationToken ct = default)
    {
        int records;
        
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        // ExecuteDeleteAsync sends one DELETE straight to the database without loading rows or
        // calling SaveChangesAsync. The result is the affected row count, which is 0 when the id
        // doesn't exist.
        records = await context.Badges.Where(p => p.Id == id)
            .ExecuteDeleteAsync(cancellationToken: ct);

        return records;
    }

    public async Task<int> DeleteByPersonIdAsync(int id, CancellationToken ct = default)
    {
        int records;
        
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        // Removes every badge of the person, so the count can be above 1.
        records = await context.Badges.Where(p => p.PersonId == id)
            .ExecuteDeleteAsync(cancellationToken: ct);

        return records;
    }
    #endregion

    public async Task<int> GetBadgeIdByAttendee(int attendeeId, CancellationToken ct = default)
    {
        int badgeId;
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

            // Returns 0 when the attendee has no badge, because FirstOrDefault yields the default
            // int.
            badgeId = await context.Badges.AsNoTracking()
                .Where(p => p.AttendeeId == attendeeId )
                .Select(p => p.Id)
                .FirstOrDefaultAsync(cancellationToken: ct);

        return badgeId;
    }

    public async Task<Badge?> GetBadgeByAttendee(int attendeeId)
    {
        Badge? badge;
        
        await using var context = await _contextFactory.CreateDbContextAsync();
        
        
        {
            // Null when the attendee has no badge.
            badge = await context.Badges
                .FirstOrDefaultAsync(p => p.AttendeeId == attendeeId);
        };

        return badge;
    }
    
    public async Task<Badge> GetBadge(int badgeId, bool includeRelationalData = false, bool tracking = true)
    {
        Badge? badge;

        await using var context = await _contextFactory.CreateDbContextAsync();


        {
            // Typed as IQueryable so the optional Include and AsNoTracking calls can be reassigned
            // onto it.
            var query = context.Badges as IQueryable<Badge>;

            // Loads Attendee, plus Person with its Company, both as direct navigations of the
            // badge.
            if (includeRelationalData)
                query = query
                    .Include(p => p.Attendee)
                    .Include(p => p.Person)
                    .ThenInclude(p => p.Company);

            if (!tracking) query = query.AsNoTracking();
            
            // Throws if badgeId doesn't exist. The context is disposed on return, so even a
            // tracked result is no longer attached to a live context afterwards.
            badge = await
                query.FirstAsync(p => p.Id == badgeId);
        };

        return badge;
    }

    public async Task<Badge?> GetBadgeAsync(int badgeId, bool includeRelationalData = false,
        CancellationToken token = default)
    {
        Badge? badge;

        await using var context = await _contextFactory.CreateDbContextAsync(token);


        {
            var query = context.Badges as IQueryable<Badge>;

            // Unlike GetBadge, Person and Company are reached through the attendee
            // (Attendee.Person.Company), not through the badge's own Person.
            if (includeRelationalData)
            {
                query = query
                    .Include(p => p.Attendee)
                    .ThenInclude(p => p.Person)
                    .ThenInclude(p => p.Company);
            }

            // FirstAsync throws when no badge has this id, so a missing badge surfaces as an
            // exception, not as null.
            badge = await query.FirstAsync(p => p.Id == badgeId, cancellationToken: token);
        };
        return badge;
    }

    public async Task<Badge?> GetBadgeByExtBadgeRef(string extBadgeRef, bool includeRelationalData = false,
        bool tracking = true, CancellationToken token = default)
    {
        Badge? badge;

        await using var context = await _contextFactory.CreateDbContextAsync(token);


        {
            var query = context.Badges as IQueryable<Badge>;

            if (!tracking) query = query.AsNoTracking();
            
            if (includeRelationalData)
            {
                query = query
                    .Include(p => p.Attendee)
                    .Include(p => p.Person)
                    .ThenInclude(p => p.Company);
            }

            // The value is matched against either the external reference or the badge number. If
            // several badges match, the query has no ordering, so which one comes back is not
            // fixed. Returns null when none match.
            badge = await query.FirstOrDefaultAsync(a => a.ExternalBadgeRef == extBadgeRef || 
                                                         a.BadgeNumber == extBadgeRef
                , cancellationToken: token);
        };
        return badge;
    }

    public async Task<Badge> GetBadgeAsync(string extBadgeRef, string extPersonRef, CancellationToken token = default)
    {
        Badge badge;

        await using var context = await _contextFactory.CreateDbContextAsync(token);


        {
            // Both references must match. Loads the attendee and its event read-only, and throws
            // if no badge matches.
            badge = await context.Badges
                .AsNoTracking()
                .Include(a=> a.Attendee)
                .ThenInclude(a=> a!.Event)
                .FirstAsync(a=> a.ExternalPersonRef == extPersonRef && 
                                a.ExternalBadgeRef == extBadgeRef
                    , cancellationToken: token);
        };
        
        return badge;
    }

    public async Task<int> GetBadgeIdByPerson(int personId)
    {
        int id;

        await using var context = await _contextFactory.CreateDbContextAsync();


        {
            // Returns 0 when the person has no badge; this query runs synchronously.
            id = context.Badges
                .Where(p => p.PersonId == personId)
                .Select(p => p.Id)
                .FirstOrDefault();
        };

        return id;
    }
    
    public async Task<string> GetPersonRefAsync(int id, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        
        // Throws if the badge is missing; a null person reference becomes an empty string.
        var extRef = await context.Badges
            .Where(p => p.Id == id)
            .Select(p => p.ExternalPersonRef)
            .FirstAsync(cancellationToken: ct);

        return extRef ?? string.Empty;
    }
    
    public async Task<int> GetIdByBadgeRefAsync(string extBadgeRef, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        // Returns 0 when no badge has this external reference.
        return await context.Badges
            .Where(p => p.ExternalBadgeRef == extBadgeRef)
            .Select(p => p.Id)
            .FirstOrDefaultAsync(cancellationToken: ct);
    }
    
    public async Task<int> GetIdByPersonRefAsync(string extPersonRef, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        
        return await context.Badges
            .Where(p => p.ExternalPersonRef == extPersonRef)
            .Select(p => p.Id)
            .FirstOrDefaultAsync(cancellationToken: ct);
    }
    public async Task<List<Badge>> LoadListAsync(int skip, int take, CancellationToken ct = default)

    {
        List<Badge> model;
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        {
            // Newest first by CreatedAt; for example, skip 20 and take 10 return the 21st to 30th
            // newest badges.
            model = await context.Badges
                    .OrderByDescending(p => p.CreatedAt)
                    .Skip(skip).Take(take)
                    .ToListAsync(cancellationToken: ct);
        };
        return model;
    }
    public async Task<bool> IsReusableAsync(int id, CancellationToken ct)
    {

        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        // Throws if the badge doesn't exist.
        return await context.Badges.Where(p => p.Id == id)
            .Select(p => p.IsReusable)
            .FirstAsync(cancellationToken: ct);
    }
    
    public async Task<int> GetIdByBadgeNoAsync(string badgeNo, CancellationToken ct)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        // Only BadgeNumber is matched here, and a number that isn't found throws instead of
        // returning 0.
        return await  context.Badges.Where(p => p.BadgeNumber == badgeNo)
            .Select(p=> p.Id)
            .FirstAsync(cancellationToken: ct);
    }

    public async Task<int> GetBadgeLayoutAsync(int badgeId, CancellationToken ct = default)
    {
        int? badgeLayoutId = null;
        
        await using var context = await _contextFactory.CreateDbContextAsync(ct);


        {
            // AttendeeId may be null; the "is > 0" test treats null and 0 alike as having no
            // attendee.
            var attendeeId = await context.Badges.Where(p => p.Id == badgeId)
                .Select(p => p.AttendeeId)
                .FirstAsync(cancellationToken: ct);

            if (attendeeId is > 0)
            {
                
                // With an attendee, the layout comes only from the attendee type's
                // DefaultLayoutId, and the badge's own PrintLayoutId is ignored. For example,
                // badge 7 on attendee 12, whose type has DefaultLayoutId 3, returns 3 whatever
                // badge 7's PrintLayoutId is. If the attendee row is missing, the result is null.
                badgeLayoutId = await context.Attendees
                    .Include(a => a.AttendeeType)
                    .Where(p => p.Id == attendeeId)
                    .Select(p => p.AttendeeType.DefaultLayoutId)
                    .FirstOrDefaultAsync(cancellationToken: ct);

            }
            else
            {
                // Without an attendee, the badge's own PrintLayoutId is used, read in a second
                // query on the same badge.
                badgeLayoutId = await context.Badges
                    .Where(p => p.Id == badgeId)
                    .Select(p => p.PrintLayoutId)
                    .FirstAsync(cancellationToken: ct);
            }

            // A null or 0 layout from either branch throws InvalidDataException. Neither branch
            // falls back to the other source, so the value returned is always non-zero.
            if (badgeLayoutId is null or 0) throw new
                InvalidDataException($"No layout was specified for badge with id = {badgeId}");
            

        };

        return badgeLayoutId.Value;
    }

    public async Task<int> RemoveOrphanedBadges(CancellationToken ct)
    {
        
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        // Deletes, in one statement, the badges that are not reusable and are linked to neither an
        // attendee nor a person. Reusable badges are kept even when unlinked.
        var records = await context.Badges
            .Include(p => p.Attendee)
            .Where(p => p.IsReusable == false && 
                        p.Attendee == null && 
                        p.PersonId == null)
            .ExecuteDeleteAsync(cancellationToken: ct);

        return records;
    }

    public async Task<Badge?> GetBadgeByCodeAsync(string code, CancellationToken ct)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        
        // The code matches either the badge number or the external reference, and the attendee is
        // loaded with the badge. Returns null when nothing matches.
        return await context.Badges
            .Include(p => p.Attendee)
            .Where(p=> p.BadgeNumber == code || p.ExternalBadgeRef == code)
            .FirstOrDefaultAsync(cancellationToken: ct);
    }

    public async Task<int> GetBadgeIdAsync(string code, CancellationToken ct)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        
        // Same match as GetBadgeByCodeAsync, but returns only the id, or 0 when nothing matches.
        return await context.Badges
            .Where(p=> p.BadgeNumber == code || p.ExternalBadgeRef == code)
            .Select(p => p.Id)
            .FirstOrDefaultAsync(cancellationToken: ct);
    }

    public async Task<int> DeleteRangeAsync(IEnumerable<int> ids,  CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        // An empty ids sequence matches no rows, so nothing is deleted and 0 is returned.
        return await context.Badges.Where(p => ids.Contains(p.Id))
            .ExecuteDeleteAsync(cancellationToken: ct);
    }

    public async Task<bool> CodeExistsAsync(string code,  CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        
        // Checks BadgeNumber only, unlike AnyAsync(string), which also accepts an external
        // reference.
        return await context.Badges
            .AnyAsync(p=> p.BadgeNumber == code, cancellationToken: ct);
    }
    /// <summary>
    /// Adds one Where per filter value that is set, so the conditions combine with AND. The query
    /// is only built here and runs when the caller enumerates it.
    /// </summary>
    public static IQueryable<Badge> ApplyFilter(IQueryable<Badge> query, BadgeFilter filter)
    {
        // A null flag means no restriction on that flag.
        if (filter.IsActive.HasValue)
            query = query.Where(p => p.IsActive == filter.IsActive);

        if (filter.IsReusable.HasValue)
            query = query.Where(p => p.IsReusable == filter.IsReusable);

        // Blank or whitespace text is ignored; otherwise this is a substring match, so "AB"
        // matches "XAB1".
        if (!string.IsNullOrWhiteSpace(filter.ExternalBadgeRef))
            query = query.Where(p => p.ExternalBadgeRef.Contains(filter.ExternalBadgeRef));

        if (!string.IsNullOrWhiteSpace(filter.ExternalPersonRef))
            query = query.Where(p => p.ExternalPersonRef.Contains(filter.ExternalPersonRef));

        // A LocationId of zero or less skips this condition; otherwise badges without an attendee
        // or an event are excluded.
        if (filter.LocationId > 0)
            query = query.Where(p => p.Attendee != null && p.Attendee.Event != null && p.Attendee.Event.LocationId == filter.LocationId);

        return query;
    }
}
