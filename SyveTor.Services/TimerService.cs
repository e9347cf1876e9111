/*
 * Keeps at most one one-shot timer: SetTimer closes any earlier timer before starting a new one,
 * and on firing the timer closes itself and raises OnElapsed.
 */
using System.Timers;

using Timer = System.Timers.Timer;

namespace SyveTor.Services;

public class TimerService
{
    private Timer? _timer;
    public event Action<ElapsedEventArgs>? OnElapsed;

    public void SetTimer(double interval)
    {
        _timer?.Close();
        _timer = new Timer(interval);
        _timer.Elapsed += NotifyTimerElapsed;
        _timer.AutoReset = false;
        _timer.Enabled = true;
    }

    private void NotifyTimerElapsed(object source, ElapsedEventArgs e)
    {
        _timer?.Close();
        OnElapsed?.Invoke(e);
    }
}
