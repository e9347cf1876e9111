using Mapster;
using MapsterMapper;
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SyveTor.Data.Repositories;

/// <summary>
/// Each method uses its own short-lived context, so entities and DTOs never stay attached between
/// calls.
/// </summary>
public class DeviceRepository
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;
    private readonly IMapper _mapper;

    public DeviceRepository(IDbContextFactory<ApplicationDbContext> contextFactory, IMapper mapper)
    {
        _contextFactory = contextFactory;
        _mapper = mapper;
    }

    /// <summary>
    /// Determines whether a Device with the specified Id exists in the database.
    /// </summary>
    public async Task<bool> AnyAsync(int id, CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();
        return await context.Devices
                            .Where(p => p.Id == id)
                            .AnyAsync(ct);
    }

    /// <summary>
    /// Returns a DTO for editing a device with the specified Id. Throws an exception if the device is not found.
    /// </summary>
    public async Task<EditDeviceDto> CreateEditDto(int id, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        // FirstAsync throws InvalidOperationException when no device has this Id.
        return await context.Devices
                            .Where(p => p.Id == id)
                            .ProjectToType<EditDeviceDto>()
                            .FirstAsync(ct);
    }

    /// <summary>
    /// Saves the values of the passed EditDeviceDto in the device with the specified Id. Returns the Id of the changed device.
    /// </summary>
    public async Task<int> SaveEditDto(int id, EditDeviceDto data, CancellationToken ct = default)
    {
        // An Id of 0 or less means a new device, which is added and receives its Id from
        // SaveChangesAsync.
        Device entity = new();
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        // Languages must be included so the mapped list replaces the current assignments instead
        // of adding to an empty collection.
        if (id > 0)
            entity = await context.Devices
                                  .Include(p => p.Languages)
                                  .Where(p => p.Id == id)
                                  .FirstAsync(ct);
        else
            context.Add(entity);

        // Map the properties from the DTO to the entity
        _mapper.Map(data, entity);


        // Mapping can attach Language instances the context has not seen, which would be tracked
        // as Added; changes are detected first so those entries exist before their state is reset.
        context.ChangeTracker.DetectChanges();
        // Languages themselves are never changed, only their assignment to the device
        foreach (var entry in context.ChangeTracker.Entries<Language>())
        {
            // Marking them Unchanged keeps only the device-language links for saving and stops new
            // Language rows from being inserted.
            entry.State = EntityState.Unchanged;
        }

        await context.SaveChangesAsync(ct);
        return entity.Id;
    }

    /// <summary>
    /// Deletes the device with the specified Id.
    /// </summary>
    public async Task<int> DeleteAsync(int id, CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();
        // Deletes directly in the database without loading the entity and returns the number of
        // rows removed, 0 if the Id does not exist.
        return await context.Devices
                            .Where(p => p.Id == id)
                            .ExecuteDeleteAsync(ct);
    }

    /// <summary>
    /// Applies the specified filter values to the query and returns the filtered query.
    /// </summary>
    public IQueryable<ListDeviceDto> ApplyFilter(IQueryable<ListDeviceDto> query, DeviceFilter filter)
    {
        // Each filter narrows the query only when set, so an empty filter returns the query
        // unchanged.
        if (!string.IsNullOrWhiteSpace(filter.FilterText))
            query = query.Where(p => p.Name.Contains(filter.FilterText));

        if (filter.Role != null)
            query = query.Where(p => p.Role == filter.Role);

        // A LocationId of 0 is treated like null and does not filter.
        if (filter.LocationId != null && filter.LocationId > 0)
            query = query.Where(p => p.LocationId == filter.LocationId);

        return query;
    }

    public async Task<List<DeviceDto>> LoadAllAsync(CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        return await context.Devices
                            .Include(p => p.Languages)
                            .ProjectToType<DeviceDto>()
                            .ToListAsync(ct);
    }

}
