/*
 * Reads and writes printer records through Entity Framework Core, and every async method opens its
 * own short-lived context from the injected factory, so no entities are tracked between calls.
 * ApplyFilter only adds conditions to a query the caller supplies and runs nothing itself. Editing
 * is a round trip: CreateEditDto loads one record into a DTO, and SaveEditDto copies a DTO onto a
 * loaded or newly added entity, saves it and returns its Id. Lookups by id throw when no row
 * matches, while lookups by printer name or user name return 0.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Data.Repositories;

public class PrinterRepository
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

    public PrinterRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    /// <summary>
    /// Each filter value that is set adds one Where, so the conditions combine with AND. Null flags
    /// and a blank or whitespace-only text add nothing and leave the query unchanged.
    /// </summary>
    public IQueryable<Printer> ApplyFilter(IQueryable<Printer> query, PrinterFilter filter)
    {
        if (filter.IsDeactivated.HasValue)
        {
            query = query.Where(p => p.IsDeactivated == filter.IsDeactivated);
        }

        if (filter.IsBlocked.HasValue)
        {
            query = query.Where(p => p.IsBlocked == filter.IsBlocked);
        }

        if (filter.Type.HasValue)
        {
            query = query.Where(p => p.Type == filter.Type);
        }

        // A printer matches when the text appears in either Name or PrinterName. Whether case is
        // ignored depends on how the database provider and its collation translate Contains.
        if (!string.IsNullOrWhiteSpace(filter.FilterText))
        {
            query = query.Where(p =>
                p.Name.Contains(filter.FilterText)
                || p.PrinterName.Contains(filter.FilterText)
            );
        }

        return query;
    }

    public async Task<bool> AnyAsync(string printerName, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = _contextFactory.CreateDbContext();

        return await context.Printer.Where(p => p.PrinterName == printerName).AnyAsync(ct);
    }

    public async Task<EditPrinterDto> CreateEditDto(int id, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = _contextFactory.CreateDbContext();

        return await context
            .Printer.Where(p => p.Id == id)
            .Select(p => new EditPrinterDto(p))
            .FirstAsync(ct);
    }

    /// <summary>
    /// An id of 0 or less creates a new printer. A positive id must already exist, or FirstAsync
    /// throws.
    /// </summary>
    public async Task<int> SaveEditDto(int id, EditPrinterDto data, CancellationToken ct = default
    )
    {
        await using ApplicationDbContext context = _contextFactory.CreateDbContext();
        Printer entity = new();

        if (id > 0)
        {
            entity = await context.Printer.Where(p => p.Id == id).FirstAsync(ct);
        }
        else
        {
            // The entity is added before the DTO values are copied onto it. This works because the
            // context reads the entity's values at SaveChangesAsync.
            context.Add(entity);
        }

        EditPrinterDto.CopyTo(data, entity);
        await context.SaveChangesAsync(ct);

        return entity.Id;
    }

    public async Task<int> SetStatusAsync(int id, bool deactivate, CancellationToken ct = default)
    {
        await using ApplicationDbContext context =
            await _contextFactory.CreateDbContextAsync(ct);

        // This sends one UPDATE to the database without loading any entity. It returns the number
        // of affected rows, which is 0 for an unknown id.
        return await context
            .Printer.Where(p => p.Id == id)
            .ExecuteUpdateAsync(s => s.SetProperty(p => p.IsDeactivated, deactivate));
    }

    public async Task<string> GetPrinterNameAsync(int id, CancellationToken ct = default)
    {
        await using ApplicationDbContext context = _contextFactory.CreateDbContext();

        return await context
            .Printer.Where(p => p.Id == id)
            .Select(p => p.PrinterName)
            .FirstAsync(ct);
    }

    public async Task<List<SelectPrinterDto>> LoadSelectAsync(CancellationToken ct = default)
    {
        await using ApplicationDbContext context = _contextFactory.CreateDbContext();

        return await context
            .Printer.Select(p => new SelectPrinterDto { Id = p.Id, Name = p.Name })
            .ToListAsync(ct);
    }

    public async Task<List<Printer>> LoadAllAsync(CancellationToken ct = default)
    {
        await using ApplicationDbContext context = _contextFactory.CreateDbContext();

        return await context.Printer.ToListAsync(ct);
    }

    public async Task<int> GetPrinterIdAsync(string printerName, CancellationToken ct)
    {
        await using ApplicationDbContext context =
            await _contextFactory.CreateDbContextAsync(ct);

        // FirstOrDefaultAsync gives 0 when no printer has this name, so callers must treat 0 as
        // "not found".
        return await context
            .Printer.Where(p => p.PrinterName == printerName)
            .Select(p => p.Id)
            .FirstOrDefaultAsync(ct);
    }

    public async Task<int> GetUserPrinterAsync(string userName, CancellationToken ct)
    {
        await using ApplicationDbContext context =
            await _contextFactory.CreateDbContextAsync(ct);

        int? printerId = await context
            .Users.Where(p => p.UserName == userName)
            .Select(p => p.DefaultPrinterId)
            .FirstOrDefaultAsync(ct);

        // A missing user and a user with no default printer both yield 0.
        return printerId.GetValueOrDefault();
    }
}
