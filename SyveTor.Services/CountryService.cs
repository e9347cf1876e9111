/*
 * Serves the country list from an in-memory cache that is refilled from the repository at most
 * once per day; the default country id is always read straight from the repository.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.TransferObjects;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SyveTor.Services;
public class CountryService
{
    private const string CACHE_KEY = "Country_Cache";

    private readonly IMemoryCache _cache;
    private readonly MemoryCacheEntryOptions _cacheOptions;
    private readonly CountryRepository _repository;

    public CountryService(IMemoryCache cache, IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _cache = cache;
        _repository = new CountryRepository(contextFactory);

        // Absolute expiry means a cached list is replaced at most one day after it was stored,
        // however often it is read.
        _cacheOptions = new MemoryCacheEntryOptions()
            .SetAbsoluteExpiration(TimeSpan.FromDays(1));
    }

    public Task<int> GetDefaultIdAsync(CancellationToken ct = default)
    {
        return _repository.GetDefaultIdAsync(ct);
    }

    public async Task<IList<ListCountryDto>> LoadAllAsync(CancellationToken ct = default)
    {
        // A miss, or a cached null, falls through to the database. Concurrent misses can each load
        // the list and overwrite the same key.
        var data = _cache.Get<IList<ListCountryDto>>(CACHE_KEY);
        if (data != null)
            return data;

        data = await _repository.LoadAllAsync(ct);
        _cache.Set(CACHE_KEY, data, _cacheOptions);

        return data;
    }
}
