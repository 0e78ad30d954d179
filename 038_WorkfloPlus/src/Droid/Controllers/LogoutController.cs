using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.Services;

namespace WorkfloPlus.Droid.Controllers
{
    /// <summary>
    /// The phone's sign-out: the base signs out and closes the databases; the settings screen that
    /// asked for it then goes to the login screen itself.
    /// </summary>
    public class LogoutController : BaseLogoutController
    {
        public LogoutController(ILoginService loginService, IRepositoryInitializerService repositoryInitializerService)
            : base(loginService, repositoryInitializerService)
        {
        }
    }
}
