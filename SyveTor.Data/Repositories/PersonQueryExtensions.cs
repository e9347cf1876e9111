/*
 * Query helpers for persons: the filter extension delegates to PersonRepository.ApplyFilter, an
 * existence check by id can also test the deleted and blocked flags, and a soft delete marks the
 * row instead of removing it.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;

namespace SyveTor.Data.Repositories;

public static class PersonQueryExtensions
{
    public static IQueryable<Person> ApplyFilter(this IQueryable<Person> query, PersonFilter filter) =>
        PersonRepository.ApplyFilter(query, filter);

    public static async Task<bool> AnyAsync(
        this DbSet<Person> source,
        int personId,
        bool? isDeleted = null,
        bool? isBlocked = null,
        CancellationToken cancellationToken = default)
    {
        var query = source.Where(p => p.Id == personId);

        // A null flag leaves that column unchecked; with isDeleted false and isBlocked null, a
        // non-deleted person matches whether blocked or not.
        if (isDeleted.HasValue)
        {
            query = query.Where(p => p.IsDeleted == isDeleted.Value);
        }

      if (isBlocked.HasValue)
      {
         query = query.Where(p => p.IsBlocked == isBlocked.Value);
      }

      return await query.AnyAsync(cancellationToken);
    }

   public static async Task<int> SoftDeletePersonAsync(this ApplicationDbContext context, int id, CancellationToken cancellationToken = default)
   {
      // One UPDATE without loading the row; returns 0 if the person is missing or already deleted,
      // so DeletedAt keeps its first value.
      return await context.Persons
         .Where(p => p.Id == id && p.IsDeleted == false)  // Update only non-deleted records
         .ExecuteUpdateAsync(updates => updates
                                 .SetProperty(p => p.IsDeleted, true)
                                 .SetProperty(p => p.DeletedAt, DateTime.Now), cancellationToken
                            );
   }
}
