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

        public event EventHandler StartRequested;
        public event EventHandler<bool> RunningStateChanged;

        /// <summary>
        /// StartRequested fires before IsRunning becomes true, so handlers still see the job as not
        /// running; a second Start while running does nothing.
        /// </summary>
        public void Start()
        {
            if (IsRunning)
            {
                return;
            }

            StartRequested?.Invoke(this, EventArgs.Empty);
            IsRunning = true;
        }
    }
}
