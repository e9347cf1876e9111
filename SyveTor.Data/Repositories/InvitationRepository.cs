/*
 * Reads and writes invitation rows. Each method opens its own database context from the injected
 * factory and disposes it before returning, so returned entities stay detached. Lookups go by
 * invitation code or by the person and event pair.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.Repositories;

public class InvitationRepository
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

    public InvitationRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task<Invitation> LoadAsync(string invitationCode, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        return await context.Invitations.Where(p => p.InvitationCode == invitationCode).FirstOrDefaultAsync(ct)!;
    }

    public async Task<Invitation> LoadAsync(int personId, int eventId, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        // FirstAsync throws when the person has no invitation for the event, so callers can check
        // with AnyAsync first.
        return await context.Invitations.FirstAsync(p => p.PersonId == personId && p.EventId == eventId, ct);
    }

    public async Task<bool> AnyAsync(int personId, int eventId, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        return await context.Invitations.AnyAsync(p => p.PersonId == personId && p.EventId == eventId, ct);
    }

    public async Task<int> SetUsedAsync(string invitationCode, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        // Updates matching rows in the database directly without loading them; the result is the
        // number of rows changed, so 0 means the code matched nothing.
        return await context.Invitations.Where(p => p.InvitationCode == invitationCode)
            .ExecuteUpdateAsync(s => s.SetProperty(c => c.IsUsed, true), ct);
    }

    public async Task<bool> CodeExistsAsync(string invitationCode, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        return await context.Invitations.AnyAsync(p => p.InvitationCode == invitationCode, ct);
    }

    public async Task<int> SaveAsync(Invitation invite, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        // An Id not yet present is inserted, otherwise the passed entity overwrites the stored
        // row; the return value is the count of rows written.
        if (!await context.Invitations.AnyAsync(p => p.Id == invite.Id, ct))
            context.Add(invite);
        else
            context.Update(invite);

        return await context.SaveChangesAsync(ct);
    }
}
