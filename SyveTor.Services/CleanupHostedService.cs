/*
 * Runs a daily clean-up at the StartTime held in SystemSettings. Each run empties the temporary
 * folders, trims the database log, and deletes old events, expired person documents, old persons
 * together with orphaned companies, and orphaned badges. StartAsync subscribes to the static
 * SettingsChanged event and arms a one-shot timer, and each tick starts a run unless one is still
 * going, then re-arms the timer for the next day. Each run records a job through a JobService
 * taken from a fresh scope, while the deletions go through repositories and services from one
 * long-lived scope. StopAsync disposes the timer and cancels the shared token, which then stays
 * cancelled for every later run.
 */
#pragma warning disable CS1591
#region

using System.IO.Compression;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Services.Settings;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.Results;
using SyveTor.Shared.States;

#endregion


namespace SyveTor.Services;

/// <summary>
/// Service periodically removes outdated data, logs and temporary files.
/// </summary>
public class CleanUpHostedService : IHostedService, IDisposable
{
    private readonly BadgeService _badgeService;
    /// <summary>
    /// A single source for the service lifetime; after StopAsync cancels it, later runs start with
    /// a cancelled token.
    /// </summary>
    private readonly CancellationTokenSource _cleanupTaskTokenSource = new();
    private readonly CompanyRepository _companyRepo;
    private readonly EventService _eventService;
    private readonly ILogger _logger;
    private readonly PersonDocumentService _personDocumentService;
    /// <summary>
    /// Both repositories are created directly from the context factory rather than resolved from
    /// the container.
    /// </summary>
    private readonly PersonRepository _personRepo;
    /// <summary>
    /// Long-lived scope: the repositories and services resolved through it are shared by all
    /// cleanup runs.
    /// </summary>
    private readonly IServiceScope _scope;
    /// <summary>
    /// Root provider, kept so that DoWork can create a separate scope for each run.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly CleanUpStateProvider _stateProvider;
    private Task? _cleanupTask;
    /// <summary>
    /// InvokeCleanUp does nothing until this is set.
    /// </summary>
    private bool _isInitialized;
    private Timer? _timer;
    /// <summary>
    /// Read afresh at each run, so a settings change takes effect from the next run onwards.
    /// </summary>
    private Settings<SystemSettings> _settingsContainer;

    public CleanUpHostedService(IServiceProvider serviceProvider,
        ILogger<CleanUpHostedService> logger)
    {
        _serviceProvider = serviceProvider;
        _scope = serviceProvider.CreateScope();
        _stateProvider = _scope.ServiceProvider.GetRequiredService<CleanUpStateProvider>();
        var dbContextFactory = _scope.ServiceProvider.GetRequiredService<IDbContextFactory<ApplicationDbContext>>();
        _personRepo = new PersonRepository(dbContextFactory);
        _companyRepo = new CompanyRepository(dbContextFactory);
        // Initial settings only; OnSettingsChanged replaces them later.
        _settingsContainer = _scope.ServiceProvider.GetRequiredService<Settings<SystemSettings>>();
        _eventService = _scope.ServiceProvider.GetRequiredService<EventService>();
        _personDocumentService = _scope.ServiceProvider.GetRequiredService<PersonDocumentService>();
        _badgeService = _scope.ServiceProvider.GetRequiredService<BadgeService>();
        _logger = logger;
    }

    public void Dispose()
    {
        _timer?.Dispose();
        // Task.Dispose throws for a task that has not completed, so only a finished task is
        // disposed.
        if (_cleanupTask is { IsCompleted: true })
            _cleanupTask.Dispose();
        _scope.Dispose();
        // Removes the static subscription so that the event no longer holds or calls this
        // instance.
        SettingsService.SettingsChanged -= OnSettingsChanged;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("CleanUp Service is starting ...");
        InitService();
        // Schedules the daily clean-up from the stored settings, as a settings change does.
        OnSettingsChanged(this, new SettingsChangedEventArgs(_settingsContainer));
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("CleanUp Service is stopping ...");
        _timer?.Dispose();

        // Also true when no cleanup task exists at all, so cancellation is then requested with
        // nothing running.
        // A task can only be disposed once it has completed.
        if (_cleanupTask is not { IsCompleted: true })
            _cleanupTaskTokenSource.Cancel();
        else
            _cleanupTask.Dispose();
        return Task.CompletedTask;
    }

    /// <summary>
    ///     Init
    /// </summary>
    private void InitService()
    {
        SettingsService.SettingsChanged += OnSettingsChanged;
        _isInitialized = true; // Enable timer!
    }

    /// <summary>
    /// E.g. StartTime 03:00 at 22:00 gives tomorrow 03:00, at 02:00 gives today 03:00; an exact
    /// match moves to tomorrow.
    /// </summary>
    private DateTime CalculateNextRunDate(TimeSpan timeOfDay)
    {
        var execDate = DateTime.Now.TimeOfDay < timeOfDay
            ? DateTime.Today.Add(timeOfDay)
            : DateTime.Today.AddDays(1).Add(timeOfDay);
        _stateProvider.NextRun = execDate;
        _logger.LogDebug("Next cleanup run at {0}", execDate);
        return execDate;
    }

    private void OnSettingsChanged(object? o, SettingsChangedEventArgs e)
    {
        // Only SystemSettings changes matter here; other settings types raised on the shared event
        // are ignored.
        if (e.Settings is not Settings<SystemSettings> settings) return;

        _settingsContainer = settings;
        _timer?.Dispose();
        // Always rescheduled: there is no on/off switch, and the individual steps are controlled
        // by their day counts instead.
        _timer = GenerateCleanUpTimer(CalculateNextRunDate(_settingsContainer.Value.StartTime));
    }

    private Timer GenerateCleanUpTimer(DateTime execDateTime)
    {
        // One-shot timer; OnTimerElapsed arms the next one.
        var periodTimeSpan = Timeout.InfiniteTimeSpan; // Run once.
        var dueTimeSpan = execDateTime.Subtract(DateTime.Now);
        return new Timer(OnTimerElapsed, null, dueTimeSpan, periodTimeSpan);
    }


    private void InvokeCleanUp()
    {
        if (!_isInitialized) return;

        // A tick that arrives while a run is still active is skipped, not queued.
        if (_cleanupTask is { IsCompleted: false })
            return;

        _cleanupTask?.Dispose();
        // DoWork is called on the timer's thread and runs there until its first incomplete await;
        // the returned task is kept for the overlap check.
        _cleanupTask = DoWork(_cleanupTaskTokenSource.Token);
    }

    private void OnTimerElapsed(object? o)
    {
        // Disposes the timer that fired; since the start time has now been reached, the new timer
        // targets the next day.
        _timer?.Dispose();
        InvokeCleanUp();
        // Set next clean up!
        _timer = GenerateCleanUpTimer(CalculateNextRunDate(_settingsContainer.Value.StartTime));
    }


    /// <summary>
    ///     Run the clean up job.
    /// </summary>
    private async Task DoWork(CancellationToken ct = default)
    {
        // LastRun records when the run started.
        _stateProvider.IsRunning = true;
        _stateProvider.LastRun = DateTime.Now;
        // The per-run scope comes from the root provider, so JobService is disposed when DoWork
        // ends.
        using var scope = _serviceProvider.CreateScope();
        var jobService = scope.ServiceProvider.GetRequiredService<JobService>();
        var jobId = 0;

        try
        {
            // jobId stays 0 if creating the job fails, and the job updates are then skipped.
            jobId = await jobService.AddCleanUpJob(ct);
            await CleanUp(ct);
            if (jobId > 0)
                await jobService.UpdateJobAsync(jobId, JobStatus.Success, "CleanUp durchgeführt.", ct);
        }
        catch (Exception ex)
        {
            // Only the message is logged here, without the exception object.
            _logger.LogError("CleanUp Error: " + ex.Message);
            if (jobId > 0)
                await jobService.UpdateJobAsync(jobId, JobStatus.Failed, ex.Message, ct);
        }

        _stateProvider.IsRunning = false;
    }

    /// <summary>
    ///     CleanTmp Folder.
    /// </summary>
    public static Result ClearUpTmpFolder()
    {
        try
        {
            var paths = new List<string>
            {
                AppHelpers.ServerTempPath,
                Path.Combine(AppHelpers.ServerPublicPath, "uploads/temp")
            };

            foreach (var path in paths)
            {
                var tmpDir = new DirectoryInfo(path);
                if(tmpDir.Exists)
                    tmpDir.Delete(true);
                Directory.CreateDirectory(path);
            }
        }
        catch (Exception ex)
        {
            return Result.Fail(ex.Message);
        }


        return Result.Success("Der temporäre Ordner wurde geleert.");
    }

    /// <summary>
    ///     Remove result logs from the Db log table.
    /// </summary>
    private void ClearUpDbLogs()
    {
        try
        {
            // Log is Server generated, no need to authenticate. No UserProfileId.
            using var dbContext = _scope.ServiceProvider.GetRequiredService<IDbContextFactory<ApplicationDbContext>>().CreateDbContext();
            // DateDiffDay counts day boundaries, e.g. an entry from the 1st at 23:00 is 30 days
            // old on the 31st and is deleted. ExecuteDelete removes the rows in the database
            // without loading them and returns how many were removed.
            var logEntriesRemoved = dbContext.Log
                .Where(p => EF.Functions.DateDiffDay(p.Timestamp, DateTime.Today) >= 30)
                .ExecuteDelete();

            _logger.LogWarning("Log was trimmed. {0} entries where deleted.", logEntriesRemoved);
        }
        catch (Exception ex)
        {
            // The exception is swallowed, so the remaining clean-up steps still run.
            _logger.LogError(ex, "Exception, while trimming log entries.");
        }
    }

    private async Task CleanUp(CancellationToken ct = default)
    {
        _logger.LogInformation("Start CleanUp");

        // The returned Result is ignored, so a failure here does not stop the run.
        ClearUpTmpFolder();
        ClearUpDbLogs();

        // Cleanup events.
        var cleanUpEventDays = _settingsContainer.Value.CleanUpEvents;
        // A value of zero or less disables this step.
        if (cleanUpEventDays > 0)
        {
            _logger.LogInformation("CleanUp Events");
            await _eventService.DeleteOlderThanAsync(cleanUpEventDays, ct);
        }

        // Cleanup documents.
        var cleanUpDocumentsDays = _settingsContainer.Value.CleanUpPersonDocuments;
        if (cleanUpDocumentsDays > 0)
        {
            _logger.LogInformation("CleanUp Documents");
            // Each expired document is deleted one at a time through the service, not in bulk.
            var deprecatedDocuments = await _personDocumentService.Repository.GetExpiredDocumentsAsync(cleanUpDocumentsDays, ct);
            foreach (var doc in deprecatedDocuments)
            {
                await _personDocumentService.DeleteAsync(doc, ct);
            }
        }

        var cleanUpPersonsDays = _settingsContainer.Value.CleanUpPersons;
        // Orphaned companies are removed only when person clean-up is enabled.
        if (cleanUpPersonsDays > 0)
        {
            // DB Cleanup
            _logger.LogInformation("CleanUp Persons");
            await _personRepo.DeleteOlderThanAsync(cleanUpPersonsDays, ct);

            _logger.LogInformation("CleanUp Companies");
            await _companyRepo.DeleteOrphanedAsync(ct); // Remove orphaned clients.
        }

        _logger.LogInformation("CleanUp Badges");
        // Runs on every clean-up, whatever the settings say.
        await _badgeService.DeleteOrphanedBadges(ct);

        _logger.LogInformation("Finish CleanUp");
    }
}
#pragma warning restore CS1591
