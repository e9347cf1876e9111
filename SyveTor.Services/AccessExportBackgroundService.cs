/*
 * Runs queued AccessExport jobs against a Salto server in a background loop. ExecuteAsync runs a
 * pass and then waits up to a minute, or less if the state provider's IsRunning turns true and
 * releases the semaphore. Each pass takes a DI scope and asks for open jobs again after each batch
 * until none remain. It builds a plugin from the current AccessSettings for each batch and marks
 * each job Success or Failed with Export's message. LastError follows the last processed job, and
 * IsRunning is reset when no open jobs remain.
 */
#pragma warning disable CS1591
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.SALTOPlugin;
using SyveTor.Services.Settings;
using SyveTor.Shared.Entities;
using SyveTor.Shared.States;

namespace SyveTor.Services;

/// <summary>
/// Sends the queued AccessExport jobs to the Salto server: "Attendee" and "Event" jobs grant the event's accesses,
/// "Badge" jobs revoke the badge holder's permissions.
/// </summary>
public class AccessExportBackgroundService(IServiceProvider serviceProvider, AccessExportStateProvider stateProvider, ILogger<AccessExportBackgroundService> logger) : BackgroundService
{
    /// <summary>
    /// Starts at 0. Each release lets one wait end early, and releases add up, so several signals
    /// can cause several passes.
    /// </summary>
    private readonly SemaphoreSlim _signal = new(0);

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        logger.LogInformation("Access Export Background Service is running...");
        // JobService calls Start() after storing a job, which sets IsRunning; a job whose signal was missed is
        // picked up within a minute.
        stateProvider.RunningStateChanged += OnRunningStateChanged;
        try
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // A failed pass is logged and the loop goes on; cancellation is let through.
                try
                {
                    await ExportPendingJobs(stoppingToken);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    logger.LogError(ex, "Access export run failed");
                }
                // When stoppingToken is cancelled, the wait throws OperationCanceledException,
                // which is caught below to leave the loop.
                await _signal.WaitAsync(TimeSpan.FromMinutes(1), stoppingToken);
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            stateProvider.RunningStateChanged -= OnRunningStateChanged;
        }
    }

    private void OnRunningStateChanged(object? o, bool running)
    {
        if (running)
            _signal.Release();
    }

    /// <summary>
    /// Virtual, so a subclass can return another SaltoPlugin.
    /// </summary>
    protected virtual SaltoPlugin CreatePlugin(AccessSettings settings) =>
        new(settings.ActivationCode!, settings.SaltoHost, settings.SaltoPort, settings.ExportNames);

    private async Task ExportPendingJobs(CancellationToken ct)
    {
        using var scope = serviceProvider.CreateScope();
        var jobService = scope.ServiceProvider.GetRequiredService<JobService>();
        var contextFactory = scope.ServiceProvider.GetRequiredService<IDbContextFactory<ApplicationDbContext>>();
        // Asked again after each batch, since a job queued during a run raises no new signal.
        List<Job> jobs;
        while ((jobs = await jobService.GetAllOpenJobs(JobType.AccessExport, ct)).Count > 0)
        {
            // Read again for each batch, so a change to AccessSettings applies from the next
            // batch.
            var settings = scope.ServiceProvider.GetRequiredService<SettingsService>().GetSettings<AccessSettings>().Value;
            var plugin = CreatePlugin(settings);
            // Oldest first, so a revoke queued after a grant is sent after it.
            foreach (var job in jobs.OrderBy(j => j.Id))
            {
                try
                {
                    var info = await Export(plugin, contextFactory, job, settings.PermissionOnlyPresent, ct);
                    await jobService.UpdateJobAsync(job.Id, JobStatus.Success, info, ct);
                    // A success clears LastError and a failure sets it, so LastError reflects only
                    // the most recent job.
                    stateProvider.LastError = null;
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    logger.LogError(ex, "Access export failed (Job Id: {Id})", job.Id);
                    await jobService.UpdateJobAsync(job.Id, JobStatus.Failed, ex.Message, ct);
                    stateProvider.LastError = ex.Message;
                }
            }
        }

        if (stateProvider.IsRunning)
            stateProvider.IsRunning = false;
    }

    private static async Task<string> Export(SaltoPlugin plugin, IDbContextFactory<ApplicationDbContext> contextFactory, Job job, bool onlyPresent, CancellationToken ct)
    {
        // A missing badge throws, which marks the job Failed with that message.
        if (job.EntitySource == "Badge")
        {
            var badge = await new BadgeRepository(contextFactory).GetBadgeAsync(job.SourceId, token: ct)
                        ?? throw new InvalidOperationException($"Badge {job.SourceId} not found");
            plugin.RevokePermissions(badge.ExternalPersonRef!);
            return $"Zutritt entzogen ({badge.ExternalPersonRef})";
        }

        // Any source other than Badge and Event treats SourceId as a single attendee id.
        List<int> attendeeIds = [job.SourceId];
        if (job.EntitySource == "Event")
        {
            await using var context = await contextFactory.CreateDbContextAsync(ct);
            attendeeIds = await context.Attendees.Where(a => a.EventId == job.SourceId).Select(a => a.Id).ToListAsync(ct);
        }

        var attendees = new AttendeeRepository(contextFactory);
        var count = 0;
        // count sums the ExportPermissions results: an event whose three attendees each return 1
        // reports 3, and an event with no attendees succeeds with 0.
        foreach (var attendeeId in attendeeIds)
            count += plugin.ExportPermissions(await attendees.GetExportDataAsync(attendeeId, ct), onlyPresent);
        return $"Zutritt für {count} Ausweis(e) exportiert ({job.EntitySource} {job.SourceId})";
    }
}
#pragma warning restore CS1591
