/*
 * Manages badges for attendees: creating, looking up, assigning, revoking, importing, printing and
 * deleting them. Most reads and writes go through repositories built over the shared context
 * factory, while a few methods open their own short-lived context instead. Assignment runs in a
 * fixed order: load the attendee and any current badge, find the target badge by external
 * reference, validate, revoke the old badge, revoke the target badge, then save the target as
 * active for the attendee and queue a log entry and an access-export job. Revocation of a reusable
 * badge clears its attendee link, logs it against the former attendee and queues a revoke-export
 * job.
 */
using Mapster;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MimeKit;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Results;
using SyveTor.Shared.TransferObjects;
using System.Security.Claims;
using System.Threading;

namespace SyveTor.Services;

public class BadgeService
{
    private readonly ActivityLogService _activityLogService;
    private readonly AttendeeRepository _attendeeRepository;
    private readonly AttendeeTypeRepository _attendeeTypeRepository;
    private readonly BadgeRepository _badgeRepository;
    private readonly JobService _jobService;
    private readonly PrinterService _printerService;
    private readonly PrintLayoutRepository _printLayoutRepository;
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;
    /// <summary>
    /// The repositories are created directly over the context factory rather than resolved, while
    /// the three services come from the provider; GetRequiredService throws if any of them is not
    /// registered.
    /// </summary>
    public BadgeService(IServiceProvider serviceProvider, IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;

        _badgeRepository = new(_contextFactory);
        _attendeeTypeRepository = new(_contextFactory);
        _attendeeRepository = new(_contextFactory);
        _printLayoutRepository = new(_contextFactory);
        _printerService = serviceProvider.GetRequiredService<PrinterService>();
        _activityLogService = serviceProvider.GetRequiredService<ActivityLogService>();
        _jobService = serviceProvider.GetRequiredService<JobService>();
    }

    /// <summary>
    /// Gibt die ID des Ausweises des Teilnehmers zurück. Legt einen neuen Ausweis an, falls noch keiner vorhanden ist.
    /// </summary>
    /// <param name="attendee">Teilnehmer, deren Ausweis-ID gewünscht wird.</param>
    /// <returns>ID des Ausweises des Teilnehmers.</returns>
    public async Task<int> EnsureBadgeExists(Attendee attendee)
    {
        // A result above zero counts as an existing badge; zero or less leads to a new badge whose
        // layout comes from the attendee's type.
        int badgeId = await _badgeRepository.GetBadgeIdByAttendee(attendee.Id);
        if (badgeId > 0)
            return badgeId;
        else
            return await CreateBadgeAsync(attendee.Id, attendee.AttendeeTypeId);
    }

    public async Task<int> CreateBadge(CreateBadgeDto badgeData)
    {
        if (badgeData == null)
        {
            throw new ArgumentNullException(nameof(badgeData));
        }

        // The repository check receives both references, so a clash on either one rejects the
        // request before anything is written.
        if (await _badgeRepository.AnyAsync(badgeData.ExternalBadgeRef, badgeData.ExternalPersonRef))
        {
            throw new ServiceException("A badge with the given ExtBadgeRef or ExtPersonRef already exists.");
        }

        EditBadgeDto dto = new EditBadgeDto
        {
            ExternalBadgeRef = badgeData.ExternalBadgeRef,
            ExternalPersonRef = badgeData.ExternalPersonRef,
            IsReusable = badgeData.IsReusable,
            PrintLayoutId = await _printLayoutRepository.GetDefaultLayoutId()
        };

        // Saving under id 0 is how every creation path here inserts a new badge; the returned
        // value is what SaveEditDto reports.
        return await _badgeRepository.SaveEditDto(0, dto);
    }

    public async Task<Result> RevokeBadge(int badgeId, bool deleteIfNotReusable)
    {
        // No null check here: if the id is unknown, the private overload receives null and throws
        // a ServiceException.
        var badge = await _badgeRepository.GetBadgeAsync(badgeId);
        return await RevokeBadge(badge, deleteIfNotReusable);
    }

    public async Task<Result> RevokeBadgeByAttendeeId(int attendeeId, bool deleteIfNotReusable)
    {
        var badge = await _badgeRepository.GetBadgeByAttendee(attendeeId);
        // Unlike the id-based overload, a missing badge is treated as nothing to revoke and counts
        // as success.
        if (badge == null)
            return Result.Success();
        return await RevokeBadge(badge, deleteIfNotReusable);
    }
    /// <summary>
    /// Gibt alle Ausweise aus.
    /// </summary>
    /// <param name="ct">Canellation Token</param>
    /// <returns>Aufzählung aller Ausweise.</returns>
    public async Task<List<Badge>> LoadListAsync(int skip, int take, CancellationToken ct = default) => await _badgeRepository.LoadListAsync(skip, take, ct);

    public async Task<Result> AssignBadgeAsync(int attendeeId, string externalBadgeRef, ClaimsPrincipal? identity = default, CancellationToken ct = default)
    {
        Attendee? attendee = await _attendeeRepository.LoadAsync(attendeeId, ct);
        Badge? oldBadge = null;
        // The name is used for the log entries written by the revocations and the assignment
        // below.
        string identityName = identity?.Identity?.Name ?? "Unbekannt";

        if (attendee == null)
            throw new ServiceException($"Konnte Teilnehmer {{Id: {attendeeId}}} nicht laden.");

        // Both the old and the target badge must load, otherwise an exception is thrown; only the
        // checks in ValidateAssignBadge come back as a failed Result.
        int badgeId = await _badgeRepository.GetBadgeIdByAttendee(attendeeId, ct);
        if (badgeId > 0)
        {
            oldBadge = await _badgeRepository.GetBadgeAsync(badgeId, token: ct);
            if (oldBadge == null)
                throw new ServiceException($"Konnte den Ausweis {{Id: {badgeId}}} nicht laden.");
        }

        Badge? newBadge = await _badgeRepository.GetBadgeByExtBadgeRef(externalBadgeRef, false, true, ct);
        if (newBadge == null)
            throw new EntityNotFoundException(typeof(Badge), $"Der Ausweis mit der Nummer '{externalBadgeRef}' konnte nicht gefunden werden.");

        // Validation runs before any revocation, so a rejected assignment leaves both badges
        // unchanged.
        Result validateResult = await ValidateAssignBadge(attendee, newBadge);
        if (!validateResult.IsSuccess)
            return validateResult;

        // Passing true means a non-reusable old badge is deleted instead of being kept and
        // detached.
        if (oldBadge != null)
            await RevokeBadge(oldBadge, true, identityName);

        // The target badge is revoked too, which detaches it from any other attendee it may still
        // belong to. It is not deleted even when it is not reusable, as the save below assigns it.
        await RevokeBadge(newBadge, false, identityName);

        // Ausweis zuweisen
        newBadge.AttendeeId = attendee.Id;
        // The attendee link and active flag are set on the entity and copied into a fresh DTO,
        // which is then saved over the badge's existing id.
        newBadge.Attendee = attendee;
        newBadge.IsActive = true;

        EditBadgeDto dto = new EditBadgeDto(newBadge);
        await _badgeRepository.SaveEditDto(newBadge.Id, dto, ct);

        // Aktivität anlegen
        await _activityLogService.AddAttendeeEntryAsync(attendee.Id, Activity.BadgeAssigned, identityName, $"{newBadge.ExternalBadgeRef} zugewiesen", ct);
        // The access-export job is keyed by attendee, whereas revocation queues its job by badge
        // id.
        await _jobService.AddAccessExportJob(attendee.Id, ct);
        return Result.Success();
    }

    public async Task<int> ImportExternalBadgeAsync(int personId, PersonSaltoDto data, CancellationToken ct = default)
    {
        // Without an external badge reference nothing is imported and 0 is returned.
        if (string.IsNullOrEmpty(data.ExternalBadgeRef))
            return 0;

        int badgeId = 0;
        // The person reference is tried first and the badge reference only as a fallback. Example:
        // person reference unknown (0), badge reference matching badge 7, so badge 7 is updated.
        if (!string.IsNullOrEmpty(data.ExternalPersonRef))
            badgeId = await _badgeRepository.GetIdByPersonRefAsync(data.ExternalPersonRef, ct);
        if (badgeId <= 0)
            badgeId = await _badgeRepository.GetIdByBadgeRefAsync(data.ExternalBadgeRef, ct);

        EditBadgeDto dto;

        if (badgeId > 0)
        {
            dto = await _badgeRepository.CreateEditDto(badgeId, ct);
        }
        else
        {
            // A badge found by either reference is edited in place; otherwise a new DTO with
            // layout 1 is saved, and badgeId stays 0 for the insert.
            dto = new EditBadgeDto
            {
                PrintLayoutId = 1
            };
        }
        
        // Null or empty references returned early, so only a whitespace-only reference becomes
        // null here.
        dto.ExternalBadgeRef = string.IsNullOrWhiteSpace(data.ExternalBadgeRef) ? null : data.ExternalBadgeRef;
        dto.ExternalPersonRef = data.ExternalPersonRef;
        // A personId of zero or less keeps whatever person the existing badge already had.
        dto.PersonId = (personId > 0) ? personId : dto.PersonId;
        dto.IsReusable = data.OnlyAddBadge;
        // Example: a new badge with personId 5 and person reference set is active; with personId 0
        // it stays inactive unless the loaded DTO already has an attendee.
        dto.IsActive = dto.AttendeeId.HasValue || (dto.ExternalPersonRef != null && personId > 0);

        return await _badgeRepository.SaveEditDto(badgeId, dto, ct);
    }

    public async Task<int> PrintBadgeAsync(int badgeId, int locationId, ClaimsPrincipal? identity = default, CancellationToken ct = default)
    {
        int printerId = 0;
        // The user's own printer wins; any result below 1 falls back to the printer of the given
        // location.
        if (identity != null)
            printerId = await _printerService.GetUserPrinterIdAsync(identity.Identity.Name, ct);
        if (printerId < 1)
            printerId = await _printerService.GetLocationPrinterIdAsync(locationId, ct);

        return await _jobService.AddBadgeJob(badgeId, printerId, identity: identity, ct: ct);
    }

    /// <summary>
    /// Fügt den Ausweis dem Drucker hinzu.
    /// </summary>
    public Task<int> PrintBadgeOnPrinterAsync(int badgeId, int printerId, ClaimsPrincipal? identity = default, CancellationToken ct = default)
        => _jobService.AddBadgeJob(badgeId, printerId, identity: identity, ct: ct);

    public Task<int> GetIdByBadgeNoAsync(string badgeNo, CancellationToken ct = default) => _badgeRepository.GetIdByBadgeNoAsync(badgeNo, ct);

    public Task<int> GetIdByExtNoAsync(string extBadgeRef, CancellationToken ct = default) => _badgeRepository.GetIdByBadgeRefAsync(extBadgeRef, ct);

    public Task<Badge> GetBadgeByCodeAsync(string code, CancellationToken ct = default) => _badgeRepository.GetBadgeByCodeAsync(code, ct);

    public Task<bool> AnyAsync(string code, CancellationToken ct = default) => _badgeRepository.AnyAsync(code, ct);
    
    /// <summary>
    /// Returns the repository's count of removed badges.
    /// </summary>
    public Task<int> DeleteOrphanedBadges(CancellationToken ct = default) => _badgeRepository.RemoveOrphanedBadges(ct);
    public Task<int> GetIdByAsync(string badgeNumber, CancellationToken ct = default) => _badgeRepository.GetBadgeIdAsync(badgeNumber, ct);

    public async Task<Result> CreateNewBadge(string badgeNumber, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);
        // Duplicate badge numbers are rejected before the insert.
        if (await context.Badges
                .Where(p => p.BadgeNumber == badgeNumber)
                .AnyAsync(ct))
            return Result.Fail("Die Ausweisnummer ist schon vergeben.");
        // First throws if no print layout is marked as default, so creation needs one default
        // layout. The badge starts reusable, inactive and without an attendee.
        await context.Badges.AddAsync(new()
        {
            BadgeNumber = badgeNumber,
            PrintLayoutId =
                    context.PrintLayouts
                           .Where(p => p.IsDefault)
                           .Select(p => p.Id)
                           .First(),
            IsReusable = true,
            IsActive = false
        }, ct);
        await context.SaveChangesAsync(ct);
        // On success the Result carries the badge number back to the caller.
        return Result.Success(badgeNumber);
    }

    public async Task<Result> DeleteReusableBadge(string badgeNumber, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);
        IQueryable<Badge> query = context.Badges
                                      .Where(p => p.BadgeNumber == badgeNumber);

        // The two checks separate an unknown number from a badge that is still active; only
        // activity is checked, not IsReusable.
        if (!await query.AnyAsync(ct))
            return Result.Fail("Die Ausweisnummer ist nicht bekannt.");
        if (await query.AnyAsync(p => p.IsActive, ct))
            return Result.Fail("Der Ausweis kann nicht gelöscht werden, da er einer Person zugewiesen ist.");

        // ExecuteDeleteAsync removes every row with this number directly in the database, without
        // loading the entities.
        await query.ExecuteDeleteAsync(ct);
        return Result.Success(badgeNumber);
    }

    public Task<Badge> GetBadgeAsync(int id, bool includeRelationalData = false, CancellationToken ct = default) => _badgeRepository.GetBadgeAsync(id, includeRelationalData, ct);

    /// <summary>
    /// Erstellt einen neuen Ausweis.
    /// </summary>
    /// <param name="attendeeId">ID des Teilnehmers, dem der Ausweis zugewiesen wird.</param>
    /// <param name="typeId">ID des Teilnehmertyps</param>
    /// <param name="ct">Cancellation Token.</param>
    /// <returns>ID des neue erstellten Ausweises.</returns>
    /// <exception cref="InvalidOperationException">Wenn der Ausweis bereits vorhanden ist.</exception>
    private async Task<int> CreateBadgeAsync(int attendeeId, int typeId, CancellationToken ct = default)
    {
        // CreateBadgeAsync is only reached after EnsureBadgeExists found no badge, so a hit here
        // means one appeared in between, and it throws.
        if (await _badgeRepository.AnyAsync(attendeeId, ct))
        {
            throw new InvalidOperationException($"While creating a new badge for the attendee {{id: {attendeeId}}}, the attendee had already a badge.");
        }

        // The badge is linked and active at once, with the print layout of the attendee's type.
        var badge =
            new EditBadgeDto
            {
                AttendeeId = attendeeId,
                IsActive = true,
                PrintLayoutId = await _attendeeTypeRepository.GetLayoutIdAsync(typeId, ct)
            };

        int badgeId = await _badgeRepository.SaveEditDto(0, badge, ct);

        // The log uses badge.Id, which is the value on the DTO, not the returned badgeId.
        await _activityLogService.AddBadgeEntryAsync(badge.Id, Activity.BadgeAssigned, string.Empty, string.Empty, ct);

        return badgeId;
    }
    private async Task<Result> ValidateAssignBadge(Attendee attendee, Badge newBadge)
    {
        // A missing attendee is treated as a programming error and throws, while a missing badge
        // is an ordinary failed Result; the first failing check decides the message.
        if (attendee == null)
            throw new ServiceException("No Attendee was given");
        if (newBadge == null)
            return Result.Fail("Es wurde kein gültiger Ausweis angegeben.");

        // An attendee who is present cannot change badge until signed off.
        if (attendee.Status == AttendanceState.Present)
            return Result.Fail($"{attendee.FullName} ist \"anwesend\". Bitte zuvor Abmelden!");

        if (newBadge.AttendeeId > 0)
        {
            // The badge's current holder is loaded onto the badge object itself, and this same
            // object is later saved by AssignBadgeAsync.
            newBadge.Attendee = await _attendeeRepository.LoadAsync(newBadge.AttendeeId.Value);
            // Ist der Ausweis abgemeldet?
            if (newBadge.Attendee.Status == AttendanceState.Present)
            {
                return Result.Fail($"Der Ausweis ist zu {newBadge.Attendee.FullName} zugewiesen und der Status ist \"anwesend\". Bitte zuvor Abmelden!");
            }
        }

        // Überprüft, ob der Ausweis bereits dem angegebenen Teilnehmer zugewiesen ist.
        if (attendee.Badge?.Id == newBadge.Id)
        {
            // Assigning the badge the attendee already holds is reported as a failure rather than
            // silently accepted.
            return Result.Fail($"Der Ausweis ist {attendee.FullName} bereits zugewiesen.");
        }

        return Result.Success();
    }

    /// <summary>
    /// Entzieht den aktuellen Ausweis einem Teilnehmer.
    /// </summary>
    /// <exception cref="ServiceException"></exception>
    private async Task<Result> RevokeBadge(Badge? badge, bool deleteIfNotReusable = false, string userName = "")
    {
        // Callers that allow a missing badge, such as RevokeBadgeByAttendeeId, must check for null
        // themselves.
        if (badge == null)
            throw new ServiceException("No Badge was given");

        // An unassigned badge has nothing to revoke.
        if (badge.AttendeeId is null or <= 0)
            return Result.Success();

        // Deletion only happens when the caller asks for it and the badge is not reusable;
        // reusable badges are never deleted here.
        if (deleteIfNotReusable && !badge.IsReusable) //remove the badge
        {
            await _badgeRepository.DeleteAsync(badge.Id);
            return Result.Success();
        }

        // Without deletion, a non-reusable badge is left assigned and active, yet success is still
        // returned.
        if (!badge.IsReusable)
            return Result.Success();

        // The attendee id is captured before the link is cleared so the log entry goes to the
        // former holder.
        int attendeeId = (int)badge.AttendeeId;

        badge.AttendeeId = null;
        badge.Attendee = null;
        badge.IsActive = false;

        EditBadgeDto dto = new(badge);
        await _badgeRepository.SaveEditDto(badge.Id, dto);

        // Aktivität anlegen
        await _activityLogService.AddAttendeeEntryAsync(attendeeId, Activity.BadgeRevoked, userName, $"{badge.ExternalBadgeRef} entzogen");
        // The export job is keyed by badge id because the badge no longer has an attendee.
        await _jobService.AddRevokeAccessExportJob(badge.Id);

        return Result.Success();
    }

    public async Task<Badge?> GetByPersonIdAsync(int personId, CancellationToken ct)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);
        // Returns the first matching badge or null; with several matches and no ordering, which
        // one is returned is not fixed.
        return await context.Badges
                            .Where(p => p.PersonId == personId)
                            .FirstOrDefaultAsync(ct);
    }

    public async Task<Badge?> GetByAttendeeIdAsync(int attendeeId, CancellationToken ct)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);
        // Same lookup by attendee instead of person, again null when there is no match.
        return await context.Badges
                            .Where(p => p.AttendeeId == attendeeId)
                            .FirstOrDefaultAsync(ct);
    }
}
