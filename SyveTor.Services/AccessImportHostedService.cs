/*
 * Runs a once-a-day import of persons and badges from a Salto access server, and also imports on
 * demand when the state provider raises StartRequested. StartAsync subscribes to StartRequested
 * and to the static SettingsChanged event, then arms a one-shot timer for the configured start
 * time. Each timer tick starts an import and re-arms the timer for the following day. At most one
 * import task runs at a time, and every run uses one shared cancellation token that StopAsync
 * cancels. Each run records a job, imports every external person and badge, and then soft-deletes
 * persons older than the moment the run began; any failure switches the periodic flag off on the
 * in-memory settings.
 */
#pragma warning disable CS1591
using SyveTor.SALTOPlugin;
using SyveTor.Services.Settings;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.States;

namespace SyveTor.Services;

/// <summary>
/// Service communicates with a Salto server and imports Persons.
/// </summary>
public class AccessImportHostedService : IHostedService, IDisposable
{
    /// <summary>
    /// One source for the whole service lifetime: once StopAsync cancels it, it stays cancelled, so
    /// any import started afterwards receives an already cancelled token.
    /// </summary>
    private readonly CancellationTokenSource _importTaskTokenSource = new();
    private readonly ILogger _logger;
    /// <summary>
    /// Owned by this service until Dispose; the state provider and settings come from it, and
    /// DoWork creates a child scope from it for each run.
    /// </summary>
    private readonly IServiceScope _serviceScope;
    /// <summary>
    /// Replaced on every AccessSettings change; DoWork's failure path writes PeriodicImportActive
    /// on this same object.
    /// </summary>
    private Settings<AccessSettings> _accessSettings;
    private readonly AccessImportStateProvider _stateProvider;
    /// <summary>
    /// Last started import, checked by InvokeImport so that runs never overlap.
    /// </summary>
    private Task? _importTask;
    /// <summary>
    /// Set by InitService; until then InvokeImport ignores all requests.
    /// </summary>
    private bool _isInitialized;
    private Timer? _timer;

    public AccessImportHostedService(
        IServiceProvider serviceProvider,
        ILogger<AccessImportHostedService> logger)
    {
        _serviceScope = serviceProvider.CreateScope();
        _logger = logger;
        _stateProvider = _serviceScope.ServiceProvider.GetRequiredService<AccessImportStateProvider>();
        _accessSettings = _serviceScope.ServiceProvider.GetRequiredService<SettingsService>().GetSettings<AccessSettings>();
    }

    public void Dispose()
    {
        _timer?.Dispose();
        // The static event would otherwise keep this instance reachable and call it after
        // disposal.
        _stateProvider.StartRequested -= OnImportNow;
        SettingsService.SettingsChanged -= OnSettingsChanged;
        _serviceScope.Dispose();
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("AccessImport Service is starting ...");
        InitService();
        // Schedules the daily import from the stored settings, as a settings change does.
        OnSettingsChanged(this, new SettingsChangedEventArgs(_accessSettings));
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("AccessImport Service is stopping ...");

        _timer?.Dispose();
        // No import was ever started, so there is nothing to cancel.
        if (_importTask == null)
            return Task.CompletedTask;

        // Only signals the token; the running import is not awaited, so StopAsync returns before
        // it has ended.
        if (!_importTask.IsCompleted)
            _importTaskTokenSource.Cancel();

        return Task.CompletedTask;
    }

    private void InitService()
    {
        _stateProvider.StartRequested += OnImportNow;
        SettingsService.SettingsChanged += OnSettingsChanged;
        _isInitialized = true;
    }

    /// <summary>
    /// Picks the next occurrence of the time of day and publishes it as NextImport, e.g. 02:00 at
    /// 14:30 gives tomorrow 02:00, at 01:00 gives today 02:00; an exact match also moves to
    /// tomorrow.
    /// </summary>
    private DateTime CalculateNextImportDate(TimeSpan timeOfDay)
    {
        var execDate = DateTime.Now.TimeOfDay < timeOfDay
            ? DateTime.Today.Add(timeOfDay)
            : DateTime.Today.AddDays(1).Add(timeOfDay);
        _stateProvider.NextImport = execDate;
        return execDate;
    }

    private void OnSettingsChanged(object? o, SettingsChangedEventArgs e)
    {
        // SettingsChanged is shared by all settings types, so changes to any other type are
        // ignored.
        if (e.Settings is not Settings<AccessSettings> settings) return;

        _accessSettings = settings;
        // The old schedule is dropped first, so only one timer is ever pending.
        _timer?.Dispose();

        // When the periodic import is off no new timer is created and NextImport is reset to
        // default(DateTime).
        if (_accessSettings.Value.PeriodicImportActive)
            _timer = GenerateImportTimer(CalculateNextImportDate(_accessSettings.Value.StartTime));
        else
            _stateProvider.NextImport = default;
    }

    private Timer GenerateImportTimer(DateTime execDateTime)
    {
        // One-shot timer; OnTimerElapsed arms the next one.
        var periodTimeSpan = Timeout.InfiniteTimeSpan; // Run once.
        // E.g. a run due tomorrow at 02:00, computed at 14:30, yields a due time of 11.5 hours.
        var dueTimeSpan = execDateTime.Subtract(DateTime.Now);
        return new Timer(OnTimerElapsed, null, dueTimeSpan, periodTimeSpan);
    }

    private void InvokeImport()
    {
        if (!_isInitialized) return;

        // A request arriving while an import is running is dropped, not queued.
        if (_importTask != null && !_importTask.IsCompleted)
            return;

        // Only a completed task reaches this point, which is the state Task.Dispose requires.
        _importTask?.Dispose();
        // Run off the caller's thread: the state's Start() sets IsRunning after this returns, and a run that
        // completed synchronously (SQLite, the blocking client) would leave it set for good.
        _importTask = Task.Run(() => DoWork(_importTaskTokenSource.Token));
    }

    /// <summary>
    /// Manual trigger raised through the state provider.
    /// </summary>
    private void OnImportNow(object? o, EventArgs e)
    {
        InvokeImport();
    }

    /// <summary>
    /// Disposes the timer that just fired, starts the import without waiting for it, and schedules
    /// the same time on the next day, because the current time has now reached the start time.
    /// </summary>
    private void OnTimerElapsed(object? o)
    {
        _timer?.Dispose();
        InvokeImport();
        _timer = GenerateImportTimer(CalculateNextImportDate(_accessSettings.Value.StartTime));
    }

    /// <summary>
    /// Import persons from external data provider.
    /// </summary>
    private async Task DoWork(CancellationToken ct = default)
    {
        // LastImport holds the start time of the run, not its end.
        _stateProvider.IsRunning = true;
        _stateProvider.LastImport = DateTime.Now;

        // A child scope per run, so JobService and the import services are fresh for each import
        // and disposed when DoWork ends.
        using var scope = _serviceScope.ServiceProvider.CreateScope();
        var jobService = scope.ServiceProvider.GetRequiredService<JobService>();
        var jobId = 0;

        try
        {
            // jobId stays 0 when creating the job fails, and the checks below then skip updating a
            // job that does not exist.
            jobId = await jobService.AddAccessImportJob(ct);
            await Import(scope, ct);
            if (jobId > 0)
                await jobService.UpdateJobAsync(jobId, JobStatus.Success, "Salto Import durchgeführt.", ct);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Could not import from SALTO");
            // Only the shared in-memory settings object is changed; no SettingsChanged event is
            // raised here.
            _accessSettings.Value.PeriodicImportActive = false;
            if (jobId > 0)
                await jobService.UpdateJobAsync(jobId, JobStatus.Failed, ex.Message, ct);
        }

        // Reached after the catch as well, because every exception from the try block is caught
        // above.
        _stateProvider.IsRunning = false;
    }

    private async Task Import(IServiceScope scope, CancellationToken ct = default)
    {
        _logger.LogInformation("Start SALTO Import");

        // A new plugin is built for each import from the settings as they are at that moment.
        var saltoPlugin = CreatePlugin(_accessSettings.Value);
        // The exception ends the run in DoWork's catch, which switches the periodic import off.
        if (!saltoPlugin.IsConnected())
            throw new ServiceException("Salto is not connected! Disabling periodic import.");

        // Errors come back through the out string; a non-empty value aborts the run before any
        // person is written.
        var extPersons = saltoPlugin.GetPersons(out var error, _accessSettings.Value.AttendeeFlag);
        if (!string.IsNullOrEmpty(error))
            throw new ServiceException("Salto Import Exception: " + error);

        var personService = scope.ServiceProvider.GetRequiredService<PersonService>();
        var badgeService = scope.ServiceProvider.GetRequiredService<BadgeService>();

        var importDate = DateTime.Now;
        foreach (var extPerson in extPersons)
        {
            // Stays 0 for badge-only records and records without a last name, and the badge is
            // then imported with personId 0.
            var personId = 0;

            // Create person, only persons with a last name && OnlyAddBadge == false.
            if (!extPerson.OnlyAddBadge && !string.IsNullOrWhiteSpace(extPerson.LastName))
            {
                personId = await personService.ImportExternalPersonAsync(extPerson, ct);
            }

            // A badge failure is logged and the loop continues; a failure in the person import
            // leaves the loop, ends the run and skips RemoveDeletedPersons.
            try
            {
                // Create badge
                await badgeService.ImportExternalBadgeAsync(personId, extPerson, ct);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Save Badge failed. ExtBdgRef: '" + extPerson.ExternalBadgeRef + "'");
            }
        }

        // importDate was taken before the loop, so the cut-off lies before anything written during
        // this run.
        await RemoveDeletedPersons(personService, importDate, ct);

        _logger.LogInformation("Finish SALTO Person Import");
    }


    /// <summary>
    /// Virtual, so a subclass can supply its own plugin instance.
    /// </summary>
    protected virtual SaltoPlugin CreatePlugin(AccessSettings settings) =>
        new(settings.ActivationCode!, settings.SaltoHost, settings.SaltoPort, false);

    private async Task RemoveDeletedPersons(PersonService personService, DateTime importDate, CancellationToken ct = default)
    {
        await personService.SoftDeleteOlderThanAsync(importDate, "SALTO Import", ct);
    }
}
#pragma warning restore CS1591
