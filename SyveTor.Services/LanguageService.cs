/*
 * Reads language data through the language repository and keeps the full language list in the
 * memory cache for one day. That cached list is used to turn a person's language into a
 * CultureInfo.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Services;

public class LanguageService
{
    /// <summary>
    /// One key holds the whole list; entries are not cached per language.
    /// </summary>
    private const string CACHE_KEY = "Language_Cache";

    private readonly IMemoryCache _cache;
    private readonly MemoryCacheEntryOptions _cacheOptions;
    private readonly LanguageRepository _repository;

    public LanguageService(IMemoryCache cache, IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _cache = cache;
        _repository = new LanguageRepository(contextFactory);
        // The expiry is absolute, so the list is reloaded at most one day after it was cached,
        // however often it is read.
        _cacheOptions = new MemoryCacheEntryOptions
        {
            AbsoluteExpirationRelativeToNow = TimeSpan.FromDays(1)
        };
    }

    public Task<int> GetDefaultIdAsync(CancellationToken ct = default)
    {
        return _repository.GetDefaultIdAsync(ct);
    }

    public Task<int> GetIdByLocaleAsync(string locale, CancellationToken ct = default)
    {
        return _repository.GetIdByLocaleAsync(locale, ct);
    }

    public Task<int> GetIdByLocaleAsync(CultureInfo cultureInfo, CancellationToken ct = default)
    {
        return GetIdByLocaleAsync(cultureInfo.Name, ct);
    }

    public async Task<IReadOnlyCollection<ListLanguageDto>> LoadAllAsync(CancellationToken ct = default)
    {
        // A null value means a cache miss; the list is then loaded and stored under the same key.
        var data = _cache.Get<IReadOnlyCollection<ListLanguageDto>>(CACHE_KEY);

        if (data != null)
        {
            return data;
        }

        data = await _repository.LoadAllAsync(ct);

        _cache.Set(CACHE_KEY, data, _cacheOptions);

        return data;
    }

    /// <summary>
    /// Falls back to the invariant culture in two cases: the person has no language, or the Id is
    /// missing from the cached list. The second can happen for a language added after the list was
    /// cached.
    /// </summary>
    public async Task<CultureInfo> GetCultureFromPersonIdAsync(int personId, CancellationToken ct = default)
    {
        var languageId = await _repository.GetIdByPersonAsync(personId, ct);

        if (!languageId.HasValue)
        {
            return CultureInfo.InvariantCulture;
        }

        var locale = (await LoadAllAsync(ct))
            .FirstOrDefault(p => p.Id == languageId)?
            .Culture;

        return locale ?? CultureInfo.InvariantCulture;
    }
}
