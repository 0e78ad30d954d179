/*
 * Drives the auto sign-out controller with a five-minute inactivity limit on a manual timer and
 * clock. The warning message comes only once idle time passes some point between 3.5 and 4.5
 * minutes, and it is sent just once. A reset restarts the count. Five idle minutes after the reset
 * sign the user out, clear the token, empty the sync queue, remove downloads and stop the timer.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Tests.Doubles;
using Xunit;

namespace WorkfloPlus.Tests.Core
{
    [Collection("Core")]
    public class AutoSignoutControllerTests
    {
        [Fact]
        public async Task Inactivity_brings_a_warning_then_a_sign_out_and_an_interaction_restarts_the_countdown()
        {
            var timer = new ManualTimer();
            // The decorator swaps the app's timer for the manual one, so the test can see through
            // Enabled whether the countdown runs.
            using var core = new CoreFixture(b => b.RegisterDecorator<WorkfloPlus.Core.Controllers.Support.ITimer>((c, p, appTimer) => timer));
            core.Server.Settings.AutoDeviceSignOut = 5;
            await core.SignInAsync();
            var warnings = 0;
            core.Resolve<IEventMessenger>().Subscribe<AutoSignoutWarningMessage>(m => warnings++);
            var controller = core.Resolve<IAutoSignoutController>();
            controller.ResetInactivityTimers();
            Assert.True(timer.Enabled);

            core.Clock.Advance(TimeSpan.FromMinutes(3.5));
            Assert.False(await controller.AutoSignoutIfInactivityPeriodHasElapsed());
            Assert.Equal(0, warnings);
            core.Clock.Advance(TimeSpan.FromMinutes(1));
            Assert.False(await controller.AutoSignoutIfInactivityPeriodHasElapsed());
            Assert.False(await controller.AutoSignoutIfInactivityPeriodHasElapsed());
            Assert.Equal(1, warnings);

            controller.ResetInactivityTimers();
            core.Clock.Advance(TimeSpan.FromMinutes(2));
            Assert.False(await controller.AutoSignoutIfInactivityPeriodHasElapsed());
            Assert.NotNull(core.Resolve<IAppState>().AccessToken);

            // Two plus three minutes make five since the reset, the full limit, so this check
            // signs out.
            core.Clock.Advance(TimeSpan.FromMinutes(3));
            Assert.True(await controller.AutoSignoutIfInactivityPeriodHasElapsed());
            Assert.Equal(1, core.Resolve<TestLogoutController>().Logouts);
            Assert.Null(core.Resolve<IAppState>().AccessToken);
            Assert.Contains("DequeueAll", core.SyncQueue.Queued);
            Assert.Contains("remove all", core.Downloads.Requests);
            Assert.False(timer.Enabled);
        }
    }
}
