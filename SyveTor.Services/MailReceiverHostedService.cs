/*
 * Watches a mailbox through ImapIdleClient and hands each new message to IcsService for parsing.
 * The loop runs only while the IMAP settings enable the ICS service and the license includes the
 * ICS import module. It is started when the host starts or when the IMAP settings switch it on,
 * and stopped when they switch it off or the host stops. Start never lets a second loop run beside
 * a live one. The constructor already subscribes to the static SettingsChanged event, so settings
 * changes are handled even before StartAsync.
 */
#pragma warning disable CS1591
#region

using SyveTor.License;
using SyveTor.Services.Settings;
using SyveTor.Shared.Entities;
using SyveTor.Shared.States;

#endregion


namespace SyveTor.Services;

/// <summary>
///     Receive (S/)MIME messages and extract possible ICS invitations to create person data.
/// </summary>
public class MailReceiverHostedService : IHostedService, IDisposable
{
    private readonly IcsService _icsService;
    private readonly ImapIdleClient _imapIdleClient;
    private readonly LicenseStateProvider _licenseState;
    private readonly ILogger _logger;
    private readonly IServiceScope _serviceScope;
    private Settings<ImapSettings> _icsSettings;
    private Task? _backgroundTask;
    /// <summary>
    /// Volatile because the restart continuation reads it on another thread.
    /// </summary>
    private volatile bool _stopRequested;

    public MailReceiverHostedService(
        ILogger<MailReceiverHostedService> logger,
        LicenseStateProvider licenseState,
        ImapIdleClient imapIdleClient,
        IServiceProvider serviceProvider)
    {
        _logger = logger;
        _licenseState = licenseState;
        _imapIdleClient = imapIdleClient;
        _serviceScope = serviceProvider.CreateScope();
        _icsService = _serviceScope.ServiceProvider.GetRequiredService<IcsService>();
        _icsSettings = _serviceScope.ServiceProvider.GetRequiredService<SettingsService>().GetSettings<ImapSettings>();
        SettingsService.SettingsChanged += SettingsChanged;
    }

    public void Dispose()
    {
        SettingsService.SettingsChanged -= SettingsChanged;
        _imapIdleClient.NewMailFound -= ImapIdleClientOnNewMailFound;
        _icsService.Dispose();
        _serviceScope.Dispose();
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        if (_icsSettings.Value.RunIcsService)
            Start();
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        // Setting the flag cancels any restart still waiting for the old loop to finish.
        _stopRequested = true;
        // Exit signals the client to end; the loop task itself is not awaited.
        _imapIdleClient.Exit();
        _imapIdleClient.NewMailFound -= ImapIdleClientOnNewMailFound;
        _logger.LogInformation("ICS Service is stopped.");
        return Task.CompletedTask;
    }

    private void Start()
    {
        if (!_icsSettings.Value.RunIcsService)
            return;

        if (!_licenseState.License.HasModule(ApplicationModule.IcsImport))
        {
            _logger.LogWarning("Trying to run ICS Service without valid license! Aborting.");
            return;
        }

        // Prevents a second IMAP loop; any finished task, including a faulted one, is replaced.
        if (_backgroundTask is null or { IsCompleted: true })
        {
            _logger.LogInformation("ICS Service is starting");
            _stopRequested = false;
            // Removing the handler before adding it keeps exactly one subscription across
            // restarts.
            _imapIdleClient.NewMailFound -= ImapIdleClientOnNewMailFound;
            _imapIdleClient.NewMailFound += ImapIdleClientOnNewMailFound;
            _backgroundTask = _imapIdleClient.RunAsync(_icsSettings.Value);
        }
        else if (_stopRequested)
        {
            // A stopped loop is still ending; start again once it has finished.
            _stopRequested = false;
            // Re-checks the flag when the old loop has ended, so a stop requested in the meantime,
            // e.g. settings switched off, on, and off again, prevents the restart.
            _backgroundTask!.ContinueWith(_ => { if (!_stopRequested) Start(); }, TaskScheduler.Default);
        }
    }

    /// <summary>
    /// The raising thread waits until ParseMessage finishes, and an exception from ParseMessage is
    /// rethrown to the client that raised the event.
    /// </summary>
    private void ImapIdleClientOnNewMailFound(object? sender, MimeKit.MimeMessage e)
    {
        _logger.LogInformation("Found new Mail with subject: {subject}", e.Subject);
        Task
            .Run(async () => { await _icsService.ParseMessage(e); })
            .ConfigureAwait(false)
            .GetAwaiter()
            .GetResult();
    }

    private void SettingsChanged(object? sender, SettingsChangedEventArgs e)
    {
        if (e.Settings is not Settings<ImapSettings> settings) return;

        _icsSettings = settings;

        // Enabling starts the loop, or schedules a restart if it is still ending; disabling stops
        // it.
        if (_icsSettings.Value.RunIcsService)
            Start();
        else
            StopAsync(CancellationToken.None);
    }
}
#pragma warning restore CS1591
