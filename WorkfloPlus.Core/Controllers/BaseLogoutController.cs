using System.Threading.Tasks;
using WorkfloPlus.Core.Services;

namespace WorkfloPlus.Core.Controllers
{
    /// <summary>
    /// Signs out and closes the databases; each app adds the move to its login screen.
    /// </summary>
    public abstract class BaseLogoutController : ILogoutController
    {
        private readonly ILoginService _loginService;
        private readonly IRepositoryInitializerService _repositoryInitializerService;

        protected BaseLogoutController(ILoginService loginService, IRepositoryInitializerService repositoryInitializerService)
        {
            _loginService = loginService;
            _repositoryInitializerService = repositoryInitializerService;
        }

        /// <summary>
        /// Cancels sync and downloads and clears the session (ILoginService.SignOut), then closes
        /// the database connections; returns the sign-out result.
        /// </summary>
        public virtual async Task<bool> LogoutAsync()
        {
            var signedOut = _loginService.SignOut();
            await _repositoryInitializerService.CloseConnectionsAsync();
            return signedOut;
        }
    }
}
