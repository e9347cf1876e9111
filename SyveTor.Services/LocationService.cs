/*
 * Decides which locations a user may pick: all of them for admins, otherwise those the repository
 * matches to the upper-cased user name. A default location is then taken from that list.
 */
using System.Linq;
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;

namespace SyveTor.Services;

public class LocationService
{
    private readonly LocationRepository _repository;

    public LocationService(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _repository = new LocationRepository(contextFactory);
    }

    /// <summary>
    /// Throws a ServiceException when the user may pick no location. Otherwise it returns the first
    /// location flagged IsDefault, or the first in the list when none is flagged.
    /// </summary>
    public async Task<int> GetDefaultLocationIdAsync(ClaimsPrincipal user, CancellationToken ct = default)
    {
        var locations = await LoadSelectAsync(user, ct);

        if (!locations.Any())
        {
            throw new ServiceException("Es wurde kein berechtigter Standort gefunden.");
        }

        var matchDefault = locations.Where(a => a.IsDefault).Select(a => a.Id).ToList();

        return matchDefault.Any() ? matchDefault.First() : locations.First().Id;
    }

    public Task<Location?> GetLocationAsync(int locationId, CancellationToken ct = default)
    {
        return _repository.GetAsync(locationId, ct);
    }

    public Task<IList<Location>> ListAsync(CancellationToken ct = default)
    {
        return _repository.ListAsync(ct);
    }

    public async Task<IList<Location>> LoadSelectAsync(ClaimsPrincipal user, CancellationToken ct = default)
    {
        if (user.IsInRole("Admin"))
        {
            return await ListAsync(ct);
        }

        // A user without a name is looked up with an empty string.
        var identityName = user.Identity?.Name?.ToUpper() ?? "";

        return await _repository.LoadSelectAsync(identityName, ct);
    }
}
