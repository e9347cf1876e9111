/*
 * Narrows a ChangeEntry query to match a ChangeLogFilter, adding one Where clause for each filter
 * field that has a value, so every supplied condition must hold. Fields left null or blank add
 * nothing, and the query is only composed here, not run.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;


namespace SyveTor.Data.Repositories
{
    public static class ChangeLogRepository
    {
        public static IQueryable<ChangeEntry> ApplyFilter(IQueryable<ChangeEntry> query, ChangeLogFilter filter)
        {
            // Both date bounds compare calendar days only, so an entry at 23:59 on EndDate still
            // passes.
            if (filter.StartDate.HasValue)
                query = query.Where(p => p.Timestamp.Date >= filter.StartDate.Value.Date);
            if (filter.EndDate.HasValue)
                query = query.Where(p => p.Timestamp.Date <= filter.EndDate.Value.Date);
            if (filter.Action.HasValue)
                query = query.Where(p => (int?)p.Action == (int?)filter.Action);
            if (filter.ObjectType.HasValue)
                query = query.Where(p => (int?)p.ObjectType == (int?)filter.ObjectType);
            if (filter.ObjectReference.HasValue)
                query = query.Where(p => p.ObjectReference == filter.ObjectReference);
            if (!string.IsNullOrWhiteSpace(filter.FilterText))
                query = query.Where(p => p.User.Contains(filter.FilterText) || p.FieldName.Contains(filter.FilterText));
            return query;
        }
    }
}
