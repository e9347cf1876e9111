using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.TransferObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SyveTor.Data.Repositories;

/// <summary>
/// Each method creates and disposes its own context from the factory, so instances hold no tracked
/// state between calls.
/// </summary>
public class CountryRepository
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

    public CountryRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    /// <summary>
    /// Returns the default Country Id according to the database. If no default country is assigned in the database, 0 is returned.
    /// </summary>
    public async Task<int> GetDefaultIdAsync(CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();
        // If several countries are flagged as default, the one returned is whichever the database
        // yields first.
        return await context.Countries
                            .Where(p => p.IsDefault)
                            .Select(p => p.Id)
                            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Returns the Id of the country with the specified ISO code.
    /// </summary>
    public async Task<int> GetIdByIsoCodeAsync(string isoName, CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();
        var result = await context.Countries
                                  .Where(p => p.IsoName == isoName)
                                  .Select(p => p.Id)
                                  .FirstOrDefaultAsync(ct);
        // Ids start at 1, so the 0 that FirstOrDefaultAsync yields for an unknown code is treated
        // as not found.
        if (result < 1)
            throw new EntityNotFoundException(typeof(Country), $"Das Land mit dem ISO-Code '{isoName}' konnte nicht gefunden werden.");
        return result;
    }

    /// <summary>
    /// Loads a list of all Countries.
    /// </summary>
    public async Task<IList<ListCountryDto>> LoadAllAsync(CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();
        // Only Id and Name are read, so the list query never loads full Country entities.
        return await context.Countries
                            .OrderBy(p => p.Name)
                            .Select(p => new ListCountryDto
                            {
                                Id = p.Id,
                                Name = p.Name,
                            })
                            .ToListAsync(ct);

    }

}
