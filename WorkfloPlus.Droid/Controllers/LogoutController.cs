using System.Threading.Tasks;
using Android.Content;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Droid.Activities;
using AndroidApplication = Android.App.Application;

namespace WorkfloPlus.Droid.Controllers
{
    /// <summary>
    /// The phone's sign-out: the base signs out and closes the databases, then the login screen
    /// opens (also after an auto sign-out, which no screen asked for; the login screen is SingleTop,
    /// so the settings screen's own move to it reuses this one).
    /// </summary>
    public class LogoutController : BaseLogoutController
    {
        public LogoutController(ILoginService loginService, IRepositoryInitializerService repositoryInitializerService)
            : base(loginService, repositoryInitializerService)
        {
        }

        public override async Task<bool> LogoutAsync()
        {
            var result = await base.LogoutAsync();
            var intent = new Intent(AndroidApplication.Context, typeof(LoginActivity));
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
            AndroidApplication.Context.StartActivity(intent);
            return result;
        }
    }
}
