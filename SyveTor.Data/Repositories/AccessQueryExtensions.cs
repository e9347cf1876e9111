/*
 * Loads every access, including its location and attendee types, as selection-list entries.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;
namespace SyveTor.Data.Repositories;

public static class AccessQueryExtensions {

    /// <summary>
    /// The query runs immediately, and the token can cancel it.
    /// </summary>
    public static async Task<List<SelectAccessDto>> GetSelectionListAsync(this DbSet<Access> source, CancellationToken ct = default) {
        return await source
            .Include(p => p.Location)
            .Include(p => p.AttendeeTypes)
            .Select(p => new SelectAccessDto(p)).ToListAsync(cancellationToken: ct);
    }
}
