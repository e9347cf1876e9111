/*
 * Reads and writes API token rows. Each method creates its own database context from the factory
 * and disposes it, so calls share no tracked entities. Validation and listing consider only active
 * tokens. Revoking clears the active flag instead of deleting the row, so a revoked token stays
 * stored but no longer validates.
 */
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SyveTor.Data.Repositories;

public class ApiTokenRepository
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

    public ApiTokenRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task<bool> IsValidAsync(string token, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        // The token must match exactly and be active, so a revoked token returns false.
        return await context.ApiTokens.AnyAsync(p => p.Token == token && p.IsActive, ct);
    }
    public async Task<List<ApiToken>> LoadAllAsync(int skip, int take, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        
        // Ordering by name before Skip/Take keeps the pages stable; for example, skip 20 and take
        // 10 returns the 21st to 30th active tokens by name.
        var query = context.ApiTokens.AsQueryable().Where(p => p.IsActive).OrderBy(p => p.Name).Skip(skip).Take(take);
        return await query.ToListAsync(ct);
    }

    public async Task<int> SaveAsync(ApiTokenCreateDto data, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        
        var edited = new ApiToken();
        context.Add(edited);

        ApiTokenCreateDto.CopyTo(data, edited);

        return await context.SaveChangesAsync(ct);
    }
    
    public async Task<int> SaveAsync(ApiTokenEditDto data, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        
        var edited = new ApiToken();
        // An Id of zero or less inserts a new token. A positive Id loads and overwrites the stored
        // token, or throws if no row has that Id.
        if (data.Id > 0)
        {
            edited = await context.ApiTokens.FindAsync([data.Id], ct) ?? throw new EntityNotFoundException(typeof(ApiToken), "Der API Token konnte nicht gefunden werden.");
        }
        else
        {
            context.Add(edited);
        }
        
        ApiTokenEditDto.CopyTo(data, edited);

        return await context.SaveChangesAsync(ct);
    }

    public async Task<int> RevokeAsync(int id, CancellationToken ct)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        
        // Runs one UPDATE statement in the database without tracking the entity, and returns the
        // number of rows changed, which is 0 for an unknown id.
        return await context.ApiTokens.Where(p => p.Id == id).ExecuteUpdateAsync(setter => setter.SetProperty(p => p.IsActive, false), ct);
    }
    
    public async Task UpdateUseDateAsync(string token)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        
        // Stamps local server time directly in the database on every row with this token string,
        // whether it is active or revoked.
        await context.ApiTokens.Where(p => p.Token == token).ExecuteUpdateAsync(setter => setter.SetProperty(p => p.UseDate, DateTime.Now));
        
        await context.SaveChangesAsync();
    }
}
