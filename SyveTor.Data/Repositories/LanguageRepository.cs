/*
 * Gives each language operation its own database context from the factory. Default-language lookup
 * and switching go through the cached query extensions, and other results are projected to ids or
 * list DTOs.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Data.Repositories;

public class LanguageRepository
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

    public LanguageRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task<int> GetDefaultIdAsync(CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        // After the first successful call the id comes from the static cache, so the context is
        // opened but not queried.
        return await context.Languages.GetDefaultLanguageIdAsync(ct);
    }

    public async Task SetDefaultAsync(int languageId, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        await context.Languages.SetDefaultLanguageAsync(languageId, ct);
    }

    public async Task<IReadOnlyCollection<ListLanguageDto>> LoadAllAsync(CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();

        // Only active languages are listed, sorted by locale name.
        return await context.Languages
            .OrderBy(p => p.LocaleName)
            .Where(p => p.IsActive)
            .Select(p => new ListLanguageDto { Id = p.Id, Locale = p.LocaleName })
            .ToListAsync(ct);
    }

    public async Task<int> GetIdByLocaleAsync(string locale, CancellationToken ct)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        // Returns 0 when no active language has the locale, since an empty result falls back to
        // the int default.
        return await context.Languages
            .Where(p => p.IsActive && p.LocaleName == locale)
            .Select(p => p.Id)
            .FirstOrDefaultAsync(ct);
    }

    public async Task<int?> GetIdByPersonAsync(int personId, CancellationToken ct)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        // A missing person yields the default of the projected value rather than an exception.
        return await context.Persons
            .Where(p => p.Id == personId)
            .Select(p => p.LanguageId)
            .FirstOrDefaultAsync(ct);
    }
}
