using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Analytics;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels
{
    /// <summary>
    /// Picks the first screen: sign-in without a stored session, else the landing screen, or the
    /// job details of a workfloplus: link. A rooted device and revoked storage stop the start.
    /// </summary>
    public class SplashScreenViewModel : BaseViewModel
    {
        private readonly IAppStartController _appStartController;
        private readonly IRootDetector _rootDetector;
        private readonly IDeepLinkParser _deepLinkParser;

        public override string AnalyticsScreenName => "SplashScreen";

        public SplashScreenViewModel(IAnalytics analytics, IAutoSignoutController autoSignoutController,
            IAppStartController appStartController, IRootDetector rootDetector, IDeepLinkParser deepLinkParser)
            : base(analytics, autoSignoutController)
        {
            _appStartController = appStartController;
            _rootDetector = rootDetector;
            _deepLinkParser = deepLinkParser;
        }

        /// <summary>
        /// deepLink is the launching intent's data (null on a plain start). Storage is asked for at
        /// sign-in, so only a signed-in start checks that it is still granted.
        /// </summary>
        public async Task SelectInitialScreen(string deepLink)
        {
            if (_rootDetector.IsDeviceRooted)
            {
                InvokeShowAlert((int)AlertId.ROOT_DETECTED);
                return;
            }

            if (!await _appStartController.IsLoggedIn())
            {
                InvokeNavigate<LoginViewModel>();
                return;
            }

            if (HasCapability(typeof(IStoragePermissions)) && !((IStoragePermissions)_capabilities).CheckHasStoragePermission())
            {
                InvokeShowAlert((int)AlertId.PERMISSIONS_DENIED);
                return;
            }

            // Without local data or team settings the session cannot be used: sign in again. The
            // initializer's result is true only when every table was new, so the tables are checked.
            await _appStartController.InitializeRepositoriesAsync();
            if (!_appStartController.CheckRepositoriesInitialized() || !_appStartController.HasTeamSettings())
            {
                InvokeNavigate<LoginViewModel>();
                return;
            }

            await _appStartController.RequeueMissingSyncTasksAsync();

            if (string.IsNullOrEmpty(deepLink))
            {
                GoToLandingScreen();
                return;
            }

            var (success, deepLinkModel) = _deepLinkParser.ParseDeepLink(deepLink);
            if (!success)
            {
                InvokeShowAlert((int)AlertId.INVALID_DEEPLINK);
                return;
            }

            InvokeNavigate<JobDetailsViewModel>(new JobDetailsNavigation { JobId = deepLinkModel.WorkflowId, Title = deepLinkModel.Title });
        }

        public void GoToLandingScreen()
        {
            InvokeNavigate<LandingViewModel>();
        }
    }
}
