/*
 * Hands print jobs from producers to an asynchronous consumer. Enqueue adds a job and releases one
 * semaphore permit, and DequeueAsync waits for a permit before taking a job. The semaphore starts
 * at zero, so consumers block until something is queued. A counter is raised and lowered next to
 * the queue.
 */
using System.Collections.Concurrent;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Services;

public class PrintJobQueue
{
    private readonly SemaphoreSlim _signal = new(0);
    private readonly ConcurrentQueue<PrintJobDto> _workItems = new();
    private int _queueCount;

    public void QueueBackgroundWorkItem(PrintJobDto workItem)
    {
        ArgumentNullException.ThrowIfNull(workItem);
        _workItems.Enqueue(workItem);
        _queueCount++;
        _signal.Release();
    }


    /// <summary>
    /// Waits until a job has been signalled or ct is cancelled; cancellation surfaces as an
    /// exception from WaitAsync.
    /// </summary>
    public async Task<PrintJobDto?> DequeueAsync(
        CancellationToken ct)
    {
        await _signal.WaitAsync(ct);
        _workItems.TryDequeue(out var workItem);
        if (workItem != null)
        {
            _queueCount--;    
        }
        return workItem;
    }

    public async Task<int> GetQueueCount(CancellationToken ct)
    {
        await _signal.WaitAsync(ct);
        return _queueCount;
    }
}
