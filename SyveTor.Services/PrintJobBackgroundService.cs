/*
 * A background worker takes print jobs from PrintJobQueue one at a time and prints each one
 * through ReportService. It keeps each job's status in JobService up to date as the job moves from
 * running to success or failure. Jobs run one after another in a loop until the host's stopping
 * token is cancelled, and a failed or cancelled job is logged before the loop moves on. Each job
 * gets its own service scope, and printing is wrapped in TimeoutAfter with ten seconds.
 */
#pragma warning disable CS1591
using SyveTor.Shared.Helpers;
using SyveTor.Shared.TransferObjects;
using System.Threading;

namespace SyveTor.Services;

/// <summary>
/// Printing Job for background process.
/// </summary>
/// <param name="serviceProvider"></param>
/// <param name="queue"></param>
/// <param name="logger"></param>
public class PrintJobBackgroundService(IServiceProvider serviceProvider, PrintJobQueue queue, ILogger<PrintJobBackgroundService> logger) : BackgroundService
{
    private readonly ILogger _logger = logger;
    private readonly PrintJobQueue _queue = queue;
    private readonly IServiceProvider _serviceProvider = serviceProvider;


    /// <summary>
    /// The warning is logged only once the processing loop returns, which happens after the
    /// stopping token has been cancelled.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Print Job Background Service Task is running...");
        await BackgroundProcessing(stoppingToken);
        _logger.LogWarning("Print Job Background Service exited the background working!");
    }

    /// <summary>
    /// Infinite loop reading and writing print jobs.
    /// </summary>
    /// <param name="ct"></param>
    /// <returns></returns>
    private async Task BackgroundProcessing(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            var printJob = await _queue.DequeueAsync(ct);
            // A null dequeue is logged with the current queue count and the loop simply tries
            // again.
            if(printJob == null)
            {
                var queueCount = await _queue.GetQueueCount(ct);
                _logger.LogError("PrintJobQueue: Could not deque print job from queue. Queue count: {Count}", queueCount);
                continue;
            }
               
           
            try 
            {
                // ExecutePrintJob marks the job Failed and rethrows, and the handlers below log
                // the error so that one bad job never ends the loop.
                await ExecutePrintJob(printJob, ct);
            }
            catch (OperationCanceledException)
            {
                // Prevent throwing if stoppingToken was signaled
                _logger.LogWarning("PrintJobQueue: Executing printing job was cancelled (Id: {Id})", printJob.Id);
            }
            catch (Exception ex) {
                _logger.LogError(ex, "PrintJobQueue: Exception thrown while printing job (Id: {Id})", printJob.Id);
            }
        }
    }

    /// <summary>
    /// base.StopAsync signals the stopping token and waits for ExecuteAsync to return, within the
    /// limits of the given token.
    /// </summary>
    public override async Task StopAsync(CancellationToken ct)
    {
        _logger.LogInformation("Print Job Background Service is stopping");

        await base.StopAsync(ct);
    }

    /// <summary>
    /// Do the job itself.
    /// </summary>
    private async Task ExecutePrintJob(PrintJobDto job, CancellationToken ct)
    {
        _logger.LogDebug("PrintJobQueue: Start Print Jobs");

        // A scope per job, so the report and job services are disposed once that job is done.
        using var scope = _serviceProvider.CreateScope();
        var reportService = scope.ServiceProvider.GetRequiredService<ReportService>();
        var jobService = scope.ServiceProvider.GetRequiredService<JobService>();
        // Checked before the status update, so a job dequeued during shutdown is left untouched.
        ct.ThrowIfCancellationRequested();
        _logger.LogDebug("PrintJobQueue: Processing job (Id: {Id})", job.Id);
        try
        {
            var jobDescription = $"Ausweis (LayoutId {job.LayoutId}, QuelleId {job.SourceId})";

            // The job is first marked Running with a description built from its layout and source
            // ids.
            await jobService.UpdateJobAsync(job.Id, Shared.Entities.JobStatus.Running,
                jobDescription, ct);
            _logger.LogInformation("PrintJobQueue: Started printing job (Id: {Id}, LayoutId: {LayoutId})",
                job.Id, job.LayoutId);
            ct.ThrowIfCancellationRequested();

            // Print with timeout
            
            await reportService
                .PrintReport(job, ct)
                .TimeoutAfter(TimeSpan.FromSeconds(10));

            await jobService.UpdateJobAsync(job.Id, Shared.Entities.JobStatus.Success, jobDescription, ct);
            _logger.LogInformation("PrintJobQueue: Finished printing job (Id: {Id}, LayoutId: {LayoutId})",
                job.Id, job.LayoutId);
        }
        catch (Exception ex)
        {
            // Records the failure reason on the job, then rethrows so that BackgroundProcessing
            // can log it.
            await jobService.UpdateJobAsync(job.Id, Shared.Entities.JobStatus.Failed, ex.Message, ct);
            // Pass exception to calling context to inform the requesting client.
            throw;
        }
        // Reached only when printing has succeeded.
        _logger.LogDebug("PrintJobQueue: End Print Jobs");
    }
}
#pragma warning restore CS1591
