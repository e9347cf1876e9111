namespace SyveTor.Shared.States
{
    /// <summary>
    /// Tracks whether the background job is running and raises RunningStateChanged on every
    /// assignment, even when the value does not change.
    /// </summary>
    public abstract class HostedServiceStateProviderBase
    {
        private bool _isRunning;

        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                _isRunning = value;
                RunningStateChanged?.Invoke(this, value);
            }
        }

        public event EventHandler ExportStarted;
        public event EventHandler<bool> RunningStateChanged;

        /// <summary>
        /// ExportStarted fires before IsRunning becomes true, so handlers still see the job as not
        /// running; a second Start while running does nothing.
        /// </summary>
        public void Start()
        {
            if (IsRunning)
            {
                return;
            }

            ExportStarted?.Invoke(this, EventArgs.Empty);
            IsRunning = true;
        }
    }
}
