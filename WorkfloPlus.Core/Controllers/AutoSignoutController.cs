/*
 * Runs a periodic inactivity check that signs the user out, publishes a one-time warning, or does
 * nothing. User interaction goes through ResetInactivityTimers, which records the interaction,
 * re-arms the warning and starts the timer. Each timer tick then calls
 * AutoSignoutIfInactivityPeriodHasElapsed, which also stops the timer when nobody is signed in or
 * the limit has been reached. One lock guards both the warning flag and the re-entrancy flag, so
 * overlapping ticks and resets do not race.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using WorkfloPlus.Core.Controllers.Support;
using WorkfloPlus.Core.Services;

namespace WorkfloPlus.Core.Controllers
{
    /// <summary>
    /// Signs the user out after the team's inactivity period (ISettingsService.AutoDeviceSignOut,
    /// in minutes; none or zero turns it off). A warning message goes out first, one minute before
    /// (or half-way for periods of two minutes or less); any interaction restarts the countdown.
    /// The timer checks every few seconds while someone is signed in and stops otherwise.
    /// </summary>
    public class AutoSignoutController : IAutoSignoutController, IDisposable
    {
        private static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan WarningBeforeSignout = TimeSpan.FromMinutes(1);

        private readonly ITimer _timer;
        private readonly IAutoSignoutService _autoSignoutService;
        private readonly ISettingsService _settingsService;
        private readonly ILogoutController _logoutController;
        private readonly IEventMessenger _eventMessenger;
        private readonly IAppState _appState;
        private readonly ILogger _logger;
        private readonly object _lock = new object();
        /// <summary>
        /// Set once the warning for the current stretch of inactivity has been published; every
        /// interaction clears it.
        /// </summary>
        private bool _warningSent;
        /// <summary>
        /// True while a check started by a tick is still running, including a slow logout.
        /// </summary>
        private bool _checking;

        public AutoSignoutController(ITimer timer, IAutoSignoutService autoSignoutService, ISettingsService settingsService,
            ILogoutController logoutController, IEventMessenger eventMessenger, IAppState appState, ILogger logger)
        {
            _timer = timer;
            _autoSignoutService = autoSignoutService;
            _settingsService = settingsService;
            _logoutController = logoutController;
            _eventMessenger = eventMessenger;
            _appState = appState;
            _logger = logger;

            // The constructor configures the timer but does not start it; the first
            // ResetInactivityTimers call does.
            _timer.Interval = CheckInterval.TotalMilliseconds;
            _timer.AutoReset = true;
            _timer.Elapsed += Timer_Elapsed;
        }

        public void ResetInactivityTimers()
        {
            _autoSignoutService.UpdateLastUserInteractionTimestamp();

            lock (_lock)
            {
                _warningSent = false;
            }

            // Restarts a timer that an earlier check stopped, for example after signing back in
            // following an automatic sign-out.
            if (!_timer.Enabled)
            {
                _timer.Start();
            }
        }

        public async Task<bool> AutoSignoutIfInactivityPeriodHasElapsed()
        {
            // With no access token nobody is signed in, so the team setting is not read and the
            // timer stays stopped until the next interaction.
            var signoutPeriod = _appState.AccessToken == null ? null : GetSignoutPeriod();
            if (signoutPeriod == null)
            {
                _timer.Stop();
                return false;
            }

            var inactivityPeriod = _autoSignoutService.GetCurrentInactivityPeriod();
            // The comparison is inclusive. With a 10-minute limit, exactly 10 minutes of
            // inactivity signs the user out.
            if (inactivityPeriod >= signoutPeriod.Value)
            {
                _timer.Stop();
                _logger.Info($"Signing out after {inactivityPeriod} of inactivity (limit {signoutPeriod.Value})");
                await _logoutController.LogoutAsync();
                return true;
            }

            // For a 10-minute limit the warning comes at 9 minutes. A 2-minute limit is not
            // greater than 2 minutes, so the warning comes at half, which is 1 minute. A 1-minute
            // limit warns at 30 seconds.
            var warningPeriod = signoutPeriod.Value > WarningBeforeSignout + WarningBeforeSignout
                ? signoutPeriod.Value - WarningBeforeSignout
                : TimeSpan.FromTicks(signoutPeriod.Value.Ticks / 2);
            var sendWarning = false;
            // The flag is tested and set together under the lock, so the warning is published only
            // once per inactivity stretch; publishing happens outside the lock.
            lock (_lock)
            {
                if (inactivityPeriod >= warningPeriod && !_warningSent)
                {
                    _warningSent = true;
                    sendWarning = true;
                }
            }

            if (sendWarning)
            {
                _logger.Info($"Inactive for {inactivityPeriod}, warning of sign out");
                _eventMessenger.Publish(new AutoSignoutWarningMessage());
            }

            return false;
        }

        public void Dispose()
        {
            // The handler is detached before disposal, so the timer no longer refers to this
            // controller.
            _timer.Elapsed -= Timer_Elapsed;
            _timer.Dispose();
        }

        /// <summary>
        /// Null when no team settings are stored or auto sign-out is off.
        /// </summary>
        private TimeSpan? GetSignoutPeriod()
        {
            // AutoDeviceSignOut is read only when team settings exist.
            var minutes = _settingsService.HasTeamSettings() ? _settingsService.AutoDeviceSignOut : null;
            // A null value and zero or negative minutes all fail the lifted comparison with 0,
            // which gives null.
            return minutes > 0 ? TimeSpan.FromMinutes(minutes.Value) : (TimeSpan?)null;
        }

        /// <summary>
        /// The method is async void because it is an event handler. The caller cannot observe its
        /// exceptions, so the catch below keeps every failure inside the method and logs it.
        /// </summary>
        private async void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_lock)
            {
                // A tick that arrives while the previous check is still awaiting is dropped, so a
                // second check or logout never starts alongside it.
                if (_checking)
                {
                    return;
                }

                _checking = true;
            }

            try
            {
                await AutoSignoutIfInactivityPeriodHasElapsed();
            }
            catch (Exception ex)
            {
                _logger.Error("Auto sign out check failed", ex);
            }
            finally
            {
                lock (_lock)
                {
                    _checking = false;
                }
            }
        }
    }
}
