/*
 * Extends the shared sign-out so that, once the base logout finishes, the device goes back to the
 * login screen. The base result is passed back unchanged, so the login screen opens whether
 * sign-out reports success or failure.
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
    public class LogoutController : BaseLogoutController
    {
        public LogoutController(
            ILoginService loginService,
            IRepositoryInitializerService repositoryInitializerService,
            IEventMessenger eventMessenger,
            ILogger logger)
            : base(loginService, repositoryInitializerService)
        {
        }

        public override async Task<bool> LogoutAsync()
        {
            // Base logout is awaited first, so the login screen only launches after it completes.
            // An exception from it skips the navigation entirely.
            var result = await base.LogoutAsync();

            var loginIntent = new Intent(
                Application.Context,
                typeof(LoginActivity));

            // Starting from the application context needs NewTask; ClearTask closes the signed-in
            // screens under it (an auto sign-out leaves no screen to close them).
            loginIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            Application.Context.StartActivity(loginIntent);

            return result;
        }
    }
}
