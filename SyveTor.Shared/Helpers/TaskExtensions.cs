/*
 * Extension methods that wait for a task but give up with a TimeoutException if a delay of the
 * given length finishes first. Both overloads race the task against Task.Delay with Task.WhenAny.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SyveTor.Shared.Helpers
{
    public static class TaskExtensions
    {
        public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout)
        {
            using var timeoutCancellationTokenSource = new CancellationTokenSource();

            // If the delay wins, the original task is not stopped. It keeps running, and only the
            // wait is abandoned.
            var completedTask = await Task.WhenAny(task,
                Task.Delay(timeout, timeoutCancellationTokenSource.Token));
            if (completedTask != task)
            {
                throw new TimeoutException();
            }

            // This cancels the pending delay once the task has won. Awaiting the finished task
            // then returns its result or rethrows its exception. For example, with a 5 s timeout
            // and a task done after 1 s, the call returns after 1 s.
            timeoutCancellationTokenSource.Cancel();

            return await task;
        }

        public static async Task TimeoutAfter(this Task task, TimeSpan timeout)
        {
            using var timeoutCancellationTokenSource = new CancellationTokenSource();

            var completedTask = await Task.WhenAny(task,
                Task.Delay(timeout, timeoutCancellationTokenSource.Token));
            if (completedTask != task)
            {
                throw new TimeoutException();
            }

            // Same order as above: stop the delay first, then await the task to surface any
            // exception it ended with.
            timeoutCancellationTokenSource.Cancel();
            await task;
        }
    }
}
