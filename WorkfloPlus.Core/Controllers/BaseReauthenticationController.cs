using System;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using WorkfloPlus.Core.Services;

namespace WorkfloPlus.Core.Controllers
{
    /// <summary>
    /// Handles ForceLogoutMessage (published when the server refuses the session): an expired
    /// session asks the user to sign in again (Reauthenticate, per app), any other reason signs out.
    /// Messages are ignored while a logout is under way.
    /// </summary>
    public abstract class BaseReauthenticationController : IReauthenticationController, IDisposable
    {
        private readonly IReauthenticationService _reauthenticationService;
        private readonly ILogger _logger;
        private readonly ILoginService _loginService;
        private readonly IRepositoryInitializerService _repositoryInitializerService;
        private readonly ISubscription<ForceLogoutMessage> _forceLogoutSubscription;

        protected BaseReauthenticationController(IReauthenticationService reauthenticationService, IEventMessenger eventMessenger,
            ILogger logger, ILoginService loginService, IRepositoryInitializerService repositoryInitializerService)
        {
            _reauthenticationService = reauthenticationService;
            _logger = logger;
            _loginService = loginService;
            _repositoryInitializerService = repositoryInitializerService;
            _forceLogoutSubscription = eventMessenger.Subscribe<ForceLogoutMessage>(OnForceLogoutMessage);
        }

        public bool IsLoggingOut
        {
            get => _reauthenticationService.IsLoggingOut;
            set => _reauthenticationService.IsLoggingOut = value;
        }

        /// <summary>
        /// Shows the app's sign-in-again screen.
        /// </summary>
        public abstract void Reauthenticate();

        /// <summary>
        /// Signs out and closes the databases, with IsLoggingOut set until done; returns the
        /// sign-out result.
        /// </summary>
        public virtual async Task<bool> LogoutAsync()
        {
            IsLoggingOut = true;
            try
            {
                var signedOut = _loginService.SignOut();
                await _repositoryInitializerService.CloseConnectionsAsync();
                return signedOut;
            }
            finally
            {
                IsLoggingOut = false;
            }
        }

        public void Dispose()
        {
            _forceLogoutSubscription?.Dispose();
        }

        private async void OnForceLogoutMessage(ForceLogoutMessage message)
        {
            if (IsLoggingOut)
            {
                _logger.Debug($"Ignoring forced logout while logging out: {message.Reason}");
                return;
            }

            _logger.Warn($"Forced logout (session expired: {message.SessionExpired}): {message.Reason}");
            try
            {
                if (message.SessionExpired)
                {
                    Reauthenticate();
                }
                else
                {
                    await LogoutAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Handling the forced logout failed", ex);
            }
        }
    }
}
