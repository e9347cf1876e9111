/*
 * Blocks and unblocks persons and companies and answers queries about their block state. A block
 * call validates the reason and user name, confirms the record exists, reads the current flag, and
 * rejects a request that would not change it. It then writes the new IsBlocked value, logs it and
 * records an activity entry. The comment getters read that activity log back by action. Each
 * public method creates its own DbContext from the factory, so in a block call the state read and
 * the update run in separate contexts.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;

namespace SyveTor.Services;

public class BlockService
{
    /// <summary>
    /// Each operation creates and disposes its own short-lived context from this factory instead of
    /// holding one for the service's lifetime.
    /// </summary>
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;
    private readonly ActivityLogService _activityLogService;
    private readonly ILogger _logger;

    public BlockService(IDbContextFactory<ApplicationDbContext> contextFactory, ActivityLogService activityLogService, ILogger<BlockService> logger)
    {
        _contextFactory = contextFactory;
        _activityLogService = activityLogService;
        _logger = logger;
    }

    /// <summary>
    /// A true block sets the flag and false clears it. A request matching the current state throws:
    /// block false for a person whose IsBlocked is already false raises the "schon entsperrt"
    /// error.
    /// </summary>
    public async Task BlockPersonAsync(int personId, string reason, string userName, bool block = true, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(reason))
        {
            throw new ServiceException($"Es wurde kein Sperrgrund angegeben.");
        }
        
        if (string.IsNullOrWhiteSpace(userName))
        {
            throw new ServiceException($"Es wurde kein Benutzer angegeben.");
        }
        
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        
        // If this existence check returns false, the call stops before any state is read or
        // written.
        if (!await context.Persons.AnyAsync(personId, false, cancellationToken: cancellationToken))
        {
            throw new ServiceException($"Die Person {{Id: {personId}}} existiert nicht oder wurde gelöscht.");
        }

        // Only the person's own flag decides here. CompanyIsBlocked is read but not consulted, so
        // a person whose company is blocked can still be blocked or unblocked individually.
        var blockStatus = await GetPersonBlockState(personId, cancellationToken);
        
        if (block && blockStatus.PersonIsBlocked)
        {
            throw new ServiceException($"Die Person {{Id: {personId}}} ist schon gesperrt.");
        }

        if (!block && !blockStatus.PersonIsBlocked)
        {
            throw new ServiceException($"Die Person {{Id: {personId}}} ist schon entsperrt.");
        }
        
        // The flag is written before the log and activity entry, so a failure while recording
        // leaves the new state in place.
        await SetPersonBlockAsync(personId, block, cancellationToken);
        
        if (block)
        {
            _logger.LogInformation("The Person (Id: {Id}) was blocked.", personId);
        }
        else
        {
            _logger.LogInformation("The Person (Id: {Id}) was unblocked.", personId);
        }

        // The reason goes to the activity log with the matching action, where the comment getters
        // later look it up.
        await _activityLogService.AddPersonEntryAsync(personId, block ? Activity.Blocked : Activity.Unblocked, userName, reason, cancellationToken);
    }

    /// <summary>
    /// This follows the same flow as BlockPersonAsync. The current state is read through the static
    /// IsCompanyBlockedAsync overload on this method's own context, and only the company's own flag
    /// counts.
    /// </summary>
    public async Task BlockCompanyAsync(int id, string reason, string userName, bool block = true, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(reason))
        {
            throw new ServiceException($"Es wurde kein Sperrgrund angegeben.");
        }
        
        if (string.IsNullOrWhiteSpace(userName))
        {
            throw new ServiceException($"Es wurde kein Benutzer angegeben.");
        }
        
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        if (!await context.Companies.AnyAsync(id, false, cancellationToken: cancellationToken))
        {
            throw new ServiceException($"Die Firma {{Id: {id}}} existiert nicht oder wurde gelöscht.");
        }

        var isBlocked = await IsCompanyBlockedAsync(context.Companies, id, cancellationToken);
        
        if (block && isBlocked)
        {
            throw new ServiceException($"Die Firma {{Id: {id}}} ist schon gesperrt.");
        }

        if (!block && !isBlocked)
        {
            throw new ServiceException($"Die Firma {{Id: {id}}} ist schon entsperrt.");
        }
        
        await SetCompanyBlockAsync(id, block, cancellationToken);

        if (block)
        {
            _logger.LogInformation("The Company (Id: {Id}) was blocked.", id);
        }
        else
        {
            _logger.LogInformation("The Company (Id: {Id}) was unblocked.", id);
        }

        await _activityLogService.AddCompanyEntryAsync(id, block ? Activity.Blocked : Activity.Unblocked, userName, reason, cancellationToken);
    }
    
    /// <summary>
    /// Returns the Message of the newest activity entry for this person whose action matches
    /// blockedState (true gives Blocked, false gives Unblocked), or an empty string when there is
    /// none.
    /// </summary>
    public async Task<string> GetPersonBlockCommentAsync(int personId, bool blockedState, CancellationToken cancellationToken = default)
    {
        var action = blockedState ? Activity.Blocked : Activity.Unblocked;
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        var comment = await context.ActivityLog
            .Where(p => p.ObjectType == ObjectType.Person && p.ObjectReferenceId == personId && p.Action == action)
            .OrderByDescending(p => p.DateTime)
            .Select(p => p.Message)
            .FirstOrDefaultAsync(cancellationToken);

        return comment ?? "";
    }

    public async Task<string> GetCompanyBlockCommentAsync(int companyId, bool blockedState, CancellationToken cancellationToken = default)
    {
        var action = blockedState ? Activity.Blocked : Activity.Unblocked;
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        var comment = await context.ActivityLog
            .Where(p => p.ObjectType == ObjectType.Company && p.ObjectReferenceId == companyId && p.Action == action)
            .OrderByDescending(p => p.DateTime)
            .Select(p => p.Message)
            .FirstOrDefaultAsync(cancellationToken);

        return comment ?? "";
    }

    /// <summary>
    /// Combines the person's own flag with the flag of a company containing the person. Each value
    /// is false when no matching row exists, and both queries share one context.
    /// </summary>
    public async Task<PersonBlockStatus> GetPersonBlockState(int personId, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        var personIsBlocked = await IsPersonBlockedAsync(context.Persons, personId, cancellationToken);
        var companyIsBlocked = await IsPersonBlockedViaCompanyAsync(context.Companies, personId, cancellationToken);
        return new PersonBlockStatus()
        {
            CompanyIsBlocked = companyIsBlocked,
            PersonIsBlocked = personIsBlocked
        };
    }

    /// <summary>
    /// ExecuteUpdateAsync sends one UPDATE straight to the database without loading or tracking the
    /// entity, so no SaveChanges is needed. An id with no row updates nothing and does not throw.
    /// </summary>
    private async Task SetCompanyBlockAsync(int id, bool block, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        await context.Companies
            .Where(a => a.Id == id)
            .ExecuteUpdateAsync(setPropertyCalls => setPropertyCalls
                    .SetProperty(c => c.IsBlocked, block),
                ct);
    }

    private async Task SetPersonBlockAsync(int id, bool block, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        await context.Persons
            .Where(a => a.Id == id)
            .ExecuteUpdateAsync(setPropertyCalls => setPropertyCalls
                    .SetProperty(p => p.IsBlocked, block),
                ct);
    }

    public async Task<bool> IsPersonBlockedAsync(int personId, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        return await IsPersonBlockedAsync(context.Persons, personId, ct);
    }

    /// <summary>
    /// FirstOrDefaultAsync on a bool projection yields false when no person has this id, so a
    /// missing person reads as not blocked.
    /// </summary>
    private static async Task<bool> IsPersonBlockedAsync(DbSet<Person> source, int personId, CancellationToken ct = default)
    {
        return await source
            .Where(p => p.Id == personId)
            .Select(p => p.IsBlocked)
            .FirstOrDefaultAsync(ct);
    }

    public async Task<bool> IsPersonBlockedViaCompanyAsync(int personId, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        return await IsPersonBlockedViaCompanyAsync(context.Companies, personId, ct);
    }

    /// <summary>
    /// Returns IsBlocked of the first company whose Persons include this id, or false if none does.
    /// The query has no ordering, so when several companies contain the person, which company's
    /// flag is returned is not fixed.
    /// </summary>
    private static async Task<bool> IsPersonBlockedViaCompanyAsync(DbSet<Company> source, int personId, CancellationToken ct = default)
    {
        return await source
            .Include(p => p.Persons)
            .Where(p => p.Persons
                .Select(a => a.Id)
                .Contains(personId))
            .Select(p => p.IsBlocked)
            .FirstOrDefaultAsync(ct);
    }

    public async Task<bool> IsCompanyBlockedAsync(int companyId, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        return await IsCompanyBlockedAsync(context.Companies, companyId, ct);
    }

    /// <summary>
    /// This overload is public and static so a caller can reuse an existing context's DbSet, as
    /// BlockCompanyAsync does. An unknown id yields false.
    /// </summary>
    public static async Task<bool> IsCompanyBlockedAsync(DbSet<Company> source, int companyId, CancellationToken ct = default)
    {
        return await source
            .Where(p => p.Id == companyId)
            .Select(p => p.IsBlocked)
            .FirstOrDefaultAsync(ct);
    }
}
