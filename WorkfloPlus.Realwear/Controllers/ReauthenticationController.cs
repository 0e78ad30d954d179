/*
 * Android side of reauthentication. Reauthenticate opens the reauthentication screen, and
 * LogoutAsync runs the shared sign-out and then starts a fresh login task. Both start activities
 * from the application context, so neither needs a current activity at hand.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Realwear.Activities;
using Application = Android.App.Application;

namespace WorkfloPlus.Realwear.Controllers
{
    public class ReauthenticationController : BaseReauthenticationController
    {
        public ReauthenticationController(
            IReauthenticationService reauthenticationService,
            IEventMessenger eventMessenger,
            ILogger logger,
            ILoginService loginService,
            IRepositoryInitializerService repositoryInitializerService)
            : base(reauthenticationService, eventMessenger, logger, loginService, repositoryInitializerService)
        {
        }

        public override void Reauthenticate()
        {
            var context = Application.Context;

            var intent = new Intent(context, typeof(ReauthenticationActivity));
            // NewTask is required when starting from the application context. SingleTop reuses the
            // screen if it is already on top rather than stacking a second copy.
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop);

            context.StartActivity(intent);
        }

        public override async Task<bool> LogoutAsync()
        {
            // Navigation waits for the base logout, and its boolean result is returned as is.
            var result = await base.LogoutAsync();

            var loginIntent = new Intent(
                Application.Context,
                typeof(LoginActivity));

            // Starting from the application context needs NewTask, and ClearTask drops the
            // signed-in screens under it.
            loginIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            Application.Context.StartActivity(loginIntent);

            return result;
        }
    }
}
