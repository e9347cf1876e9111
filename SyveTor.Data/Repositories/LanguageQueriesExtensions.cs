/*
 * Finds and switches the default language, caching its id in a static field shared by all callers
 * in the process.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.Repositories;

public static class LanguageQueriesExtensions
{
    private static int _defaultLangId;

    public static async Task<int> GetDefaultLanguageIdAsync(this IQueryable<Language> query, CancellationToken ct)
    {
        // A cached id is returned without querying, so only SetDefaultLanguageAsync in this
        // process refreshes it.
        if (_defaultLangId > 0)
            return _defaultLangId;

        var defaultId = await query.Where(p => p.IsDefault)
            .Select(p => p.Id)
            .FirstOrDefaultAsync(ct);

        if (defaultId == 0)
            throw new SyveTor.Shared.Exceptions.EntityNotFoundException(typeof(Language),
                "Es ist keine Standardsprache definiert.");

        _defaultLangId = defaultId;
        return defaultId;
    }

    public static async Task SetDefaultLanguageAsync(this IQueryable<Language> query, int languageId,
        CancellationToken ct)
    {
        var exists = await query.AnyAsync(p => p.Id == languageId, ct);

        if (!exists)
            throw new SyveTor.Shared.Exceptions.EntityNotFoundException(typeof(Language), "Sprache wurde nicht gefunden.");

        var currentDefaultId = await query.GetDefaultLanguageIdAsync(ct);
        // The old flag is cleared before the new one is set; if languageId is already the default,
        // the second update sets it back.
        await query.Where(p => p.Id == currentDefaultId).ExecuteUpdateAsync(s => s.SetProperty(p => p.IsDefault, false), ct);
        await query.Where(p => p.Id == languageId).ExecuteUpdateAsync(s => s.SetProperty(p => p.IsDefault, true), ct);
        _defaultLangId = languageId;
    }
}
