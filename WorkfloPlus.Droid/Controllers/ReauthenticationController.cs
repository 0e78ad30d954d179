using System.Threading.Tasks;
using Android.Content;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Droid.Activities;
using AndroidApplication = Android.App.Application;

namespace WorkfloPlus.Droid.Controllers
{
    /// <summary>
    /// A session the server refuses: an expired one is signed into again on the login screen, any
    /// other is signed out and the login screen shown.
    /// </summary>
    public class ReauthenticationController : BaseReauthenticationController
    {
        public ReauthenticationController(IReauthenticationService reauthenticationService, IEventMessenger eventMessenger,
            ILogger logger, ILoginService loginService, IRepositoryInitializerService repositoryInitializerService)
            : base(reauthenticationService, eventMessenger, logger, loginService, repositoryInitializerService)
        {
        }

        public override void Reauthenticate()
        {
            ShowLogin();
        }

        public override async Task<bool> LogoutAsync()
        {
            var result = await base.LogoutAsync();
            ShowLogin();
            return result;
        }

        /// <summary>
        /// Started from the application context, so NewTask; ClearTop drops the screens above an
        /// existing login screen.
        /// </summary>
        private static void ShowLogin()
        {
            var intent = new Intent(AndroidApplication.Context, typeof(LoginActivity));
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
            AndroidApplication.Context.StartActivity(intent);
        }
    }
}
