/*
 * Stores and queries background job records keyed by job type, source entity name and source id,
 * each with a status such as Pending, Success or Failed. Callers can check for a pending duplicate
 * before saving, poll pending work of one type, and change status by id through set-based updates;
 * ApplyFilter only composes a query and runs nothing.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;

namespace SyveTor.Data.Repositories;

public class JobRepository
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

    public JobRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    /// <summary>
    /// True only while a job of this type for the same source entity and id is Pending; any other
    /// status is ignored.
    /// </summary>
    public async Task<bool> AnyPending(int id, string entitySource, JobType jobType, CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();
        return await context.Jobs.AnyAsync(a => a.EntitySource == entitySource
            && a.Type == jobType
            && a.SourceId == id
            && a.Status == JobStatus.Pending, ct);
    }

    public async Task<int> SaveJobAsync(Job job, CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();
        context.Add(job);
        await context.SaveChangesAsync(ct);
        // The Id is read after SaveChangesAsync, which sets the key generated on insert.
        return job.Id;
    }

    public async Task UpdateJobAsync(int id, JobStatus status, string message, CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();
        // Writes status and message straight to the row without loading it; an unknown id updates
        // nothing and raises no error.
        await context.Jobs.Where(a => a.Id == id)
            .ExecuteUpdateAsync(s =>
                s.SetProperty(j => j.Status, status)
                    .SetProperty(p => p.Information, message), ct);
    }

    public async Task UpdateJobAsync(int id, JobStatus status, CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();
        await context.Jobs.Where(a => a.Id == id)
            .ExecuteUpdateAsync(s => s.SetProperty(j => j.Status, status), ct);
    }

    public async Task<List<Job>> GetAllOpenJobs(JobType jobType, CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();
        return await context.Jobs.Where(a => a.Type == jobType && a.Status == JobStatus.Pending).ToListAsync(ct);
    }

    public async Task<Job?> GetNextOpenJob(JobType jobType, CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();
        // Sorting by CreatedAt descending makes this return the newest pending job of the type, or
        // null when none is pending.
        return await context.Jobs.OrderByDescending(p => p.CreatedAt)
            .FirstOrDefaultAsync(a => a.Type == jobType && a.Status == JobStatus.Pending, ct);
    }

    public async Task<List<Job>> GetAllUnfinishedJobs(CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();
        return await context.Jobs.Where(p => p.Status != JobStatus.Success && p.Status != JobStatus.Failed)
            .ToListAsync(ct);
    }

    public static IQueryable<Job> ApplyFilter(IQueryable<Job> query, JobFilter filter)
    {
        // Each set filter field narrows the query with AND; unset fields add no condition, so an
        // empty filter returns the query unchanged.
        if (filter.StartDate.HasValue)
        {
            // Both bounds compare calendar dates only, so each end includes its whole day
            // regardless of time of day.
            var start = filter.StartDate.Value.Date;
            query = query.Where(p => p.CreatedAt!.Value.Date >= start);
        }

        if (filter.EndDate.HasValue)
        {
            var end = filter.EndDate.Value.Date;
            query = query.Where(p => p.CreatedAt!.Value.Date <= end);
        }

        if (filter.JobStatus.HasValue)
            query = query.Where(p => p.Status == filter.JobStatus);

        if (filter.JobType.HasValue)
            query = query.Where(p => p.Type == filter.JobType);

        if (!string.IsNullOrEmpty(filter.FilterText))
            query = query.Where(p => p.Information != null && p.Information.Contains(filter.FilterText));

        return query;
    }
}
