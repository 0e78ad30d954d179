/*
 * Launches the configured remote expert help target, either as an installed app or through a URI.
 * Which of the two is used depends on whether the RemoteExpertSolution setting is a well-formed
 * absolute URI.
 */
using System;
using WorkfloPlus.Core.ExternalApplication;
using WorkfloPlus.Core.Services;

namespace WorkfloPlus.Core.Controllers
{
    public class RequestHelpController : IRequestHelpController
    {
        private readonly ISettingsService _settingsService;
        private readonly IExternalApplicationComponent _externalApplicationComponent;
        private readonly IAppState _appState;

        public RequestHelpController(ISettingsService settingsService, IExternalApplicationComponent externalApplicationComponent,IAppState appState)
        {
            _settingsService = settingsService;
            _externalApplicationComponent = externalApplicationComponent;
            _appState = appState;
        }

        /// <summary>
        /// Any non-null setting counts as enabled, so an empty string still passes this check.
        /// </summary>
        public bool IsHelpEnabled => _settingsService.RemoteExpertSolution != null;

        public string RemoteExpertProductName => _settingsService.RemoteExpertProductName;

        /// <summary>
        /// Evaluated again on each read against the current setting.
        /// </summary>
        public bool IsUri => Uri.IsWellFormedUriString(_settingsService.RemoteExpertSolution, UriKind.Absolute);

        /// <summary>
        /// Returns true only when help is enabled and the target is installed, and in that case it
        /// first cancels the auto-download and current sync operations. Otherwise nothing is
        /// cancelled and false is returned.
        /// </summary>
        public bool GetHelp()
        {
            bool launched = false;
            if (IsHelpEnabled && _externalApplicationComponent.IsAppInstalled(_settingsService.RemoteExpertSolution, IsUri))
            {
                _appState.CancelAutoDownloadOperation();
                _appState.CancelCurrentSyncOperation();//Cancels long running sync operations
                _externalApplicationComponent.LaunchApp(_settingsService.RemoteExpertSolution, IsUri);

                launched = true;
            }

            return launched;
        }
    }
}
