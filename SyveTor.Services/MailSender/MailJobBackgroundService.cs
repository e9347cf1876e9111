/*
 * Runs a hosted loop that blocks on the mail job queue and passes each job to a mail sender
 * resolved once from this service's own DI scope. Jobs are handled one at a time, in the order
 * they are taken. A failing job is logged and the loop moves on, and cancelling the host token
 * ends the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace SyveTor.Services.MailSender;

public class MailJobBackgroundService : BackgroundService
{
    private readonly ILogger _logger;
    private readonly MailJobQueue _queue;
    private readonly MailSenderService _mailSenderService;
    private readonly IServiceScope _serviceScope;

    public MailJobBackgroundService(IServiceProvider serviceProvider, MailJobQueue queue, ILogger<MailJobBackgroundService> logger)
    {
        // The scope lets the sender be resolved outside any request and kept for the service's
        // lifetime. Dispose(bool) releases the scope.
        _serviceScope = serviceProvider.CreateScope();
        _mailSenderService = _serviceScope.ServiceProvider.GetRequiredService<MailSenderService>();
        _queue = queue;
        _logger = logger;
    }

    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Mail Job Service Task is running...");

        return SpawnBackgroundTask(stoppingToken);
    }

    private Task SpawnBackgroundTask(CancellationToken stoppingToken)
    {
        // The loop runs on a thread-pool thread so the blocking Take does not hold up host
        // startup. The continuation only logs that processing ended.
        return Task.Run(async () => await BackgroundProcessing(stoppingToken), stoppingToken)
            .ContinueWith(_ =>
            {
                _logger.LogWarning("Mail Job Service exited the background working!");
            }, stoppingToken);
    }

    private async Task BackgroundProcessing(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // Take blocks until a job is added. If the token is cancelled first, it throws
                // OperationCanceledException.
                var mailJob = _queue.Take(cancellationToken);
                await ExecuteMailJob(mailJob, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Host is stopping
            }
            catch(Exception e)
            {
                // ExecuteMailJob already logs send errors, so this catches other failures, such as
                // those from Take, and the loop continues.
                _logger.LogError(e, "MailJobQueue: Exception thrown while mailing job");
            }
        }
    }

    public override async Task StopAsync(CancellationToken ct)
    {
        _logger.LogInformation("Report Job Hosted Service is stopping");

        await base.StopAsync(ct);
    }

    private async Task ExecuteMailJob(MailJob mailJob, CancellationToken cancellationToken)
    {
        // A job taken just as the host stops is dropped rather than sent.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            await _mailSenderService.SendEmailJobAsync(mailJob, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception while executing mail job.");
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Disposing the scope also disposes the services it created, including the sender if
            // it is disposable.
            _serviceScope.Dispose();
        }
    }

    public sealed override void Dispose()
    {
        Dispose(true);
        base.Dispose();
        GC.SuppressFinalize(this);
    }
}
