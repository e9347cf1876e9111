/*
 * Reads and writes Location rows, with each method opening its own short-lived context from the
 * injected factory and disposing it before returning, so no tracked state is kept between calls.
 * The queries return the locations assigned to a user, all locations or one location by id, and
 * check whether devices, events or attendee types point at a location. SaveAsync inserts or
 * updates depending on the id. DeleteAsync removes the row directly in the database. ApplyFilter
 * narrows a query the caller has built.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Data.Repositories;

public class LocationRepository
{
    /// <summary>
    /// A factory rather than a single context, so concurrent calls never share one context or its
    /// change tracker.
    /// </summary>
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

    public LocationRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

   /// <summary>
   /// Matches NormalizedUserName exactly, so the caller must pass the already normalized form; an
   /// unknown name yields an empty list rather than an error.
   /// </summary>
   public async Task<IList<Location>> LoadSelectAsync(string normalizedUserName, CancellationToken ct = default)
    {
      await using var context = await _contextFactory.CreateDbContextAsync(ct);
      return await context.Users
          .Include(p => p.AssignedLocations)
          .Where(p => p.NormalizedUserName == normalizedUserName)
          .SelectMany(p => p.AssignedLocations).ToListAsync(ct);

    }

    public async Task<IList<Location>> ListAsync(CancellationToken ct = default)
    {
      await using var context = await _contextFactory.CreateDbContextAsync(ct);
      return await context.Locations.ToListAsync(ct);
    }

    /// <summary>
    /// FirstAsync throws InvalidOperationException when no location has the id, so callers never
    /// receive null.
    /// </summary>
    public async Task<Location> GetAsync(int locationId, CancellationToken ct = default)
    {
      await using var context = await _contextFactory.CreateDbContextAsync(ct);
      return await context.Locations.FirstAsync(p => p.Id == locationId, ct);
    }

    /// <summary>
    /// True as soon as any device row carries this LocationId; no state of the device is checked.
    /// </summary>
    public async Task<bool> AnyActiveDevices(int locationId, CancellationToken ct = default)
    {
      await using var context = await _contextFactory.CreateDbContextAsync(ct);
      return await context.Devices.AnyAsync(p => p.LocationId == locationId, ct);
    }

    public async Task<bool> AnyActiveEvents(int locationId, CancellationToken ct = default)
    {
      await using var context = await _contextFactory.CreateDbContextAsync(ct);
      return await context.Events.AnyAsync(p => p.LocationId == locationId, ct);
    }

    public async Task<bool> AnyAttendeeTypes(int locationId, CancellationToken ct = default)
    {
      await using var context = await _contextFactory.CreateDbContextAsync(ct);
      return await context.AttendeeTypes.AnyAsync(p => p.LocationId == locationId, ct);
    }

   /// <summary>
   /// A positive id must exist or FirstAsync throws; any id of zero or less inserts a new location.
   /// The result is the number of rows written, not the new key.
   /// </summary>
   public async Task<int> SaveAsync(int id, EditLocationDto data, CancellationToken ct = default)
    {
      Location entity = new();
      await using var context = await _contextFactory.CreateDbContextAsync(ct);
      if (id > 0)
      {
        entity = await context.Locations.FirstAsync(p => p.Id == id, ct);
      }
      else
      {
        // Adding before the copy still works, because an entity in the Added state is inserted
        // with whatever values it holds when SaveChangesAsync runs.
        await context.AddAsync(entity, ct);
      }
      /* copy stuff */
      EditLocationDto.CopyTo(data, entity);

      return await context.SaveChangesAsync(ct);
    }

    public async Task<int> DeleteAsync(int id, CancellationToken ct)
    {
      await using var context = await _contextFactory.CreateDbContextAsync(ct);
      // Issues a single DELETE without loading the entity; returns 0 when no row matches.
      return await context.Locations.Where(p => p.Id == id).ExecuteDeleteAsync(ct);
    }

    public IQueryable<Location> ApplyFilter(IQueryable<Location> query, IFilter filter)
    {
        // Any other filter type leaves the query unchanged.
        if (filter is LocationFilter locationFilter)
        {
            return InternalApplyFilter(query, locationFilter);
        }
        return query;
    }

   private static IQueryable<Location> InternalApplyFilter(IQueryable<Location> query,LocationFilter filter)
    {
      // Blank or whitespace-only text adds no condition.
      if (string.IsNullOrWhiteSpace(filter.FilterText) == false)
      {
        // Contains becomes a substring match in SQL; whether case is ignored depends on the
        // database collation.
        query = query.Where(p => p.Name.Contains(filter.FilterText) || p.Name.Contains(filter.FilterText));
      }

      return query;
    }
}
