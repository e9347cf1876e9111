/*
 * Reads and writes attendee types and their location-scoped defaults through Entity Framework
 * Core. Every method opens its own short-lived context from the injected factory and disposes it
 * before returning, so no tracked entities are shared between calls. A type with LocationId null
 * or 0 counts as shared and matches every location. Lookups that use FirstAsync throw when no row
 * matches.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;
namespace SyveTor.Data.Repositories;
public class AttendeeTypeRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory = contextFactory;

    public async Task<AttendeeTypeEditDto> CreateEditDto(int id, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);
        // AsSplitQuery loads Accesses and Documents in separate SQL queries instead of one joined
        // result.
        return await context.AttendeeTypes.Include(p => p.Accesses).Include(p => p.Documents)
            .Where(p => p.Id == id).Select(p => new AttendeeTypeEditDto(p)).AsSplitQuery().FirstAsync(ct);
    }
    public async Task<int> SaveEditDto(int id, AttendeeTypeEditDto data, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);
        AttendeeType type;
        // An id of 0 or below means a new type should be created.
        if (id > 0)
        {
            type = await context.AttendeeTypes.Include(p => p.Accesses).Include(p => p.Documents)
               .Where(p => p.Id == id).AsSplitQuery().FirstAsync(ct);
        }
        else
        {
            // The new row is saved first so the database assigns its Id. That Id is then written
            // back to data.Id before the full copy runs.
            type = new AttendeeType();
            context.Add(type);
            type.Name = data.Name;
            type.DefaultLayoutId = data.DefaultLayoutId;
            await context.SaveChangesAsync(ct);
            data.Id = type.Id;
        }

        // CopyTo fills the tracked entity from the DTO, which can attach Access entities to the
        // context.
        AttendeeTypeEditDto.CopyTo(data, type);
        // Every tracked Access entry is forced to Unchanged, so the next save writes no inserts or
        // updates to Access rows themselves.
        foreach (Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry<Access> entry in context.ChangeTracker.Entries<Access>())
        {
            entry.State = EntityState.Unchanged;
        }
        await context.SaveChangesAsync(ct);
        return type.Id;
    }

    public async Task<int> GetLayoutIdAsync(int id, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);
        return await context.AttendeeTypes.Where(p => p.Id == id).Select(p => p.DefaultLayoutId).FirstAsync(ct);
    }
    public async Task<int> GetDefaultIdAsync(int locationId, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);
        IQueryable<AttendeeType> query = context.AttendeeTypes;
        // A locationId of 0 or below takes the first type flagged IsDefault, whatever its
        // location.
        if (locationId <= 0)
        {
            query = query.Where(p => p.IsDefault);
        }
        else
        {
            // Shared and matching types are considered, with defaults first. For example, with
            // locationId 5, a shared non-default type and a default type at location 5 yield the
            // latter.
            query = query.Where(p => p.LocationId == null || p.LocationId == 0 || p.LocationId == locationId)
                .OrderByDescending(a => a.IsDefault);
        }
        return await query.Select(p => p.Id).FirstAsync(ct);
    }
    public async Task<List<SelectAttendeeTypeDto>> GetSelectAsync(int locationId, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);
        // As in GetDefaultIdAsync and IsInLocationAsync, a LocationId of 0 is treated as
        // shared here.
        return await context.AttendeeTypes.Where(p => p.IsBlocked != true &&
            (p.LocationId == locationId || p.LocationId == null || p.LocationId == 0))
            .Select(p => new SelectAttendeeTypeDto
            {
                Id = p.Id,
                Name = p.Name,
            }).ToListAsync(ct);
    }
    public async Task<bool> IsInLocationAsync(int attendeeTypeId, int locationId, CancellationToken ct)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);
        return await context.AttendeeTypes.Where(p => p.Id == attendeeTypeId
        && (p.LocationId == locationId || p.LocationId == null || p.LocationId == 0)).AnyAsync(ct);
    }


    public async Task SetDefaultAsync(int id, int locationId, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);

        // This clears the flag only on types whose LocationId equals the given value. It runs as a
        // separate statement before the target is set, and both statements go straight to the
        // database without tracking.
        await context.AttendeeTypes
            .Where(p => p.LocationId == locationId && p.IsDefault == true && p.Id != id)
            .ExecuteUpdateAsync(p => p.SetProperty(p => p.IsDefault, p => false), cancellationToken: ct);

        await context.AttendeeTypes.Where(p => p.Id == id)
           .ExecuteUpdateAsync(p => p.SetProperty(p => p.IsDefault, p => true), cancellationToken: ct);

    }


    public async Task<int> DeleteAsync(int id, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);
        // Returns the number of rows deleted, or 0 when the id does not exist.
        return await context.AttendeeTypes.Where(p => p.Id == id).ExecuteDeleteAsync(cancellationToken: ct);

    }


    public async Task<List<AttendeeType>> LoadAllAsync(CancellationToken ct = default)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);
        return await context.AttendeeTypes.ToListAsync(ct);
    }

    public async Task<List<Access>> GetDefaultAccessesAsync(int typeId, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);
        // Returns an empty list when the type has no accesses or does not exist.
        return await context.AttendeeTypes.Include(p => p.Accesses)
            .Where(p => p.Id == typeId).SelectMany(p => p.Accesses).ToListAsync(ct);
    }
}
