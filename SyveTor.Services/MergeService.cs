/*
 * Merges one person record into another in a single database transaction. Changed person fields
 * are saved through tracked entities first. Foreign keys are then moved with bulk updates that
 * bypass the change tracker, the source is soft-deleted, and everything commits together; the
 * block step runs only after the commit.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;

namespace SyveTor.Services;

public class MergeService
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;
    private readonly BlockService _blockService;

    public MergeService(
        IDbContextFactory<ApplicationDbContext> contextFactory,
        BlockService blockService)
    {
        _contextFactory = contextFactory;
        _blockService = blockService;
    }

    /// <summary>
    /// Moves the source's bookings, invitations, badges, documents and contact roles to the target,
    /// fills the target's empty fields from the source and soft-deletes the source; a blocked source blocks the target.
    /// </summary>
    public async Task MergePersons(int targetId, int sourceId, string? userName, CancellationToken ct = default)
    {
        // Merging a person into itself does nothing and creates no context.
        if (targetId == sourceId)
            return;

        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        await using var transaction = await context.Database.BeginTransactionAsync(ct);
        // SingleAsync throws when either Id does not exist, before anything is written.
        var target = await context.Persons.SingleAsync(p => p.Id == targetId, ct);
        var source = await context.Persons.SingleAsync(p => p.Id == sourceId, ct);
        MergePersonData(target, source);
        // The user name, or "Unknown", is passed to the context's own SaveChangesAsync overload.
        await context.SaveChangesAsync(userName ?? "Unknown", ct);

        // ExecuteUpdateAsync runs directly in the database inside the open transaction, so these
        // moves commit or roll back together with the field changes saved above.
        await context.Attendees.Where(p => p.PersonId == sourceId).ExecuteUpdateAsync(u => u.SetProperty(p => p.PersonId, targetId), ct);
        await context.Invitations.Where(p => p.PersonId == sourceId).ExecuteUpdateAsync(u => u.SetProperty(p => p.PersonId, targetId), ct);
        await context.Badges.Where(p => p.PersonId == sourceId).ExecuteUpdateAsync(u => u.SetProperty(p => p.PersonId, targetId), ct);
        await context.PersonDocument.Where(p => p.PersonId == sourceId).ExecuteUpdateAsync(u => u.SetProperty(p => p.PersonId, targetId), ct);
        await context.Events.Where(p => p.ContactPersonId == sourceId).ExecuteUpdateAsync(u => u.SetProperty(p => p.ContactPersonId, targetId), ct);
        // Soft deletion comes only after every listed reference points to the target.
        await context.SoftDeletePersonAsync(sourceId, ct);
        await transaction.CommitAsync(ct);

        // A blocked source blocks the merged person too, as the merge dialog says; the block service writes its own context.
        if (source.IsBlocked && !target.IsBlocked)
            await _blockService.BlockPersonAsync(targetId, $"Zusammengeführt mit der gesperrten Person {sourceId}: {await _blockService.GetPersonBlockCommentAsync(sourceId, true, ct)}", userName ?? "Unknown", cancellationToken: ct);
    }

    /// <summary>
    /// Fills only the target's empty fields, meaning strings that are null, empty or whitespace and
    /// nullable values without a value. The target keeps values it already has, and the source is
    /// never changed. Example: a blank target email takes the source's email; when both are set,
    /// the target keeps its own.
    /// </summary>
    private void MergePersonData(Person targetPerson, Person sourcePerson)
    {
        if (string.IsNullOrWhiteSpace(targetPerson.EmailAddress))
        {
            targetPerson.EmailAddress = sourcePerson.EmailAddress;
        }

        if (string.IsNullOrWhiteSpace(targetPerson.ExternalPersonRef))
        {
            targetPerson.ExternalPersonRef = sourcePerson.ExternalPersonRef;
        }

        if (string.IsNullOrWhiteSpace(targetPerson.Source))
        {
            targetPerson.Source = sourcePerson.Source;
        }

        if (!targetPerson.ImportDate.HasValue)
        {
            targetPerson.ImportDate = sourcePerson.ImportDate;
        }

        if (!targetPerson.CompanyId.HasValue)
        {
            targetPerson.CompanyId = sourcePerson.CompanyId;
        }
    }
}
