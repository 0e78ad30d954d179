/*
 * Forwards every ITimer member to a single System.Timers.Timer created with the instance. Start,
 * Stop and Enabled therefore act on the same timer, and handlers attach to it directly.
 */
using System.Timers;

namespace WorkfloPlus.Core.Controllers.Support
{
    /// <summary>
    /// ITimer over System.Timers.Timer; Elapsed is raised on a thread-pool thread.
    /// </summary>
    public class Timer : ITimer
    {
        /// <summary>
        /// A new System.Timers.Timer is disabled and has a 100 ms interval until its owner sets
        /// these.
        /// </summary>
        private readonly System.Timers.Timer _timer = new System.Timers.Timer();

        public event ElapsedEventHandler Elapsed
        {
            add => _timer.Elapsed += value;
            remove => _timer.Elapsed -= value;
        }

        public double Interval
        {
            get => _timer.Interval;
            set => _timer.Interval = value;
        }

        public bool AutoReset
        {
            get => _timer.AutoReset;
            set => _timer.AutoReset = value;
        }

        public bool Enabled
        {
            get => _timer.Enabled;
            set => _timer.Enabled = value;
        }

        public void Start()
        {
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
