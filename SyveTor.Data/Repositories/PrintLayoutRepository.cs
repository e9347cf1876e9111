/*
 * Reads and writes print layout rows, creating a fresh context from the factory for each call, so
 * the repository keeps no database state between calls. Edit DTOs are loaded and saved by id, and
 * an id of zero or less creates a new row. Saving a layout marked default then calls SetDefault,
 * which runs bulk updates outside the save. The default lookup and the selector list cover badge
 * layouts only, and ApplyFilter narrows a caller's query without running it.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Data.Repositories;

public class PrintLayoutRepository
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

    public PrintLayoutRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task<PrintLayoutEditDto> CreateEditDto(int id, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = _contextFactory.CreateDbContext();
        // FirstAsync throws when no layout has this id; the DTO is built inside the query
        // projection.
        return await context.PrintLayouts.Where(p => p.Id == id).Select(p => new PrintLayoutEditDto(p)).FirstAsync(ct);
    }
    
    public async Task<int> SaveEditDto(int id, PrintLayoutEditDto data, CancellationToken ct = default)
    {
        ApplicationDbContext context = _contextFactory.CreateDbContext();
        try
        {
            PrintLayout layout = new();
            // A positive id must already exist or FirstAsync throws; any other id adds a new
            // entity.
            if (id > 0)
            {
                layout = await context.PrintLayouts.FirstAsync(p => p.Id == id, ct);
            } else
            {
                context.Add(layout);
            }
            PrintLayoutEditDto.CopyTo(data, layout);

            // Saving first gives a new layout its generated Id before SetDefault uses it.
            await context.SaveChangesAsync(ct);
            // A layout saved as default takes the flag from the others.
            if (layout.IsDefault)
                await SetDefault(layout.Id, ct);

            return layout.Id;
        }
        finally
        {
            if (context is not null)
                await context.DisposeAsync();
        }
    }
    
    public async Task<int> GetDefaultLayoutId(CancellationToken ct = default)
    {
        ApplicationDbContext context = _contextFactory.CreateDbContext();
        try
        {
            // Throws if no badge layout is flagged default; if several are, the one the database
            // returns first is used.
            return await context.PrintLayouts.Where(p => p.IsDefault && p.Type == PrintLayoutType.Badge).Select(p => p.Id).FirstAsync(ct);
        }
        finally
        {
            if (context is not null)
                await context.DisposeAsync();
        }
    }

    public async Task<IEnumerable<SelectPrintLayoutDto>> GetSelectorList(CancellationToken ct = default)
    {
        ApplicationDbContext context = _contextFactory.CreateDbContext();
        try
        {
            return await context.PrintLayouts.Where(p => p.Type == PrintLayoutType.Badge).Select(p => new SelectPrintLayoutDto { Id = p.Id, Name = p.Name }).ToListAsync(ct);
        }
        finally
        {
            if (context is not null)
                await context.DisposeAsync();
        }
    }

    public async Task<string> GetLayoutFileName(int id, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);
        return await context.PrintLayouts.Where(p => p.Id == id).Select(p => p.FileName).FirstAsync(ct);
    }

    public async Task<bool> IsInUseAsync(int id, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);
        // A layout counts as in use while any attendee type names it as its default layout.
        return await context.AttendeeTypes.AnyAsync(p => p.DefaultLayoutId == id, ct);
    }

    public async Task<int> DeleteAsync(int id, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);
        // Runs as a direct database delete without change tracking and returns the affected row
        // count, which is 0 for an unknown id.
        return await context.PrintLayouts.Where(p => p.Id == id).ExecuteDeleteAsync(ct);
    }

    public async Task SetDefault(int id, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = await _contextFactory.CreateDbContextAsync(ct);
        // These run as two separate statements: other badge defaults are cleared, then this one is
        // set. A non-badge id clears the others but sets nothing.
        await context.PrintLayouts.Where(p => p.Id != id && p.Type == PrintLayoutType.Badge && p.IsDefault).ExecuteUpdateAsync(p => p.SetProperty(p2 => p2.IsDefault, p => false), ct);
        await context.PrintLayouts.Where(p => p.Id == id && p.Type == PrintLayoutType.Badge).ExecuteUpdateAsync(p => p.SetProperty(p2 => p2.IsDefault, p => true), ct);
    }

    public static IQueryable<PrintLayout> ApplyFilter(IQueryable<PrintLayout> query, PrintLayoutFilter filter)
    {
        if (!string.IsNullOrWhiteSpace(filter.FilterText))
            query = query.Where(p => EF.Functions.Like(p.Name, filter.FilterText));

        if (filter.Type.HasValue)
            query = query.Where(p => p.Type == filter.Type);

        return query;
    }
}
