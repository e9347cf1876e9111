/*
 * Extension overloads on the Company set that check whether a company exists, matched by id or by
 * exact name. Each can also require a given IsDeleted or IsBlocked value, and a null flag leaves
 * that state unchecked. The conditions are chained into one query that runs as a single existence
 * check.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;


namespace SyveTor.Data.Repositories;

    public static class CompanyQueryExtensions
    {
        public static async Task<bool> AnyAsync(
            this DbSet<Company> source,
            int companyId,
            bool? isDeleted = null,
            bool? isBlocked = null,
            CancellationToken cancellationToken = default)
        {
            var query = source.Where(p => p.Id == companyId);
            // Passing false counts only companies not deleted, true only deleted ones, and null
            // accepts either.
            if (isDeleted.HasValue)
                query = query.Where(p => p.IsDeleted == isDeleted.Value);
            if (isBlocked.HasValue)
                query = query.Where(p => p.IsBlocked == isBlocked.Value);
            return await query.AnyAsync(cancellationToken);
        }

        public static async Task<bool> AnyAsync(
            this DbSet<Company> source,
            string name,
            bool? isDeleted = null,
            bool? isBlocked = null,
            CancellationToken cancellationToken = default)
        {
            // Same checks as the id overload, but matching on Name with equality.
            var query = source.Where(p => p.Name == name);
            if (isDeleted.HasValue)
                query = query.Where(p => p.IsDeleted == isDeleted.Value);
            if (isBlocked.HasValue)
                query = query.Where(p => p.IsBlocked == isBlocked.Value);
            return await query.AnyAsync(cancellationToken);
        }
}
