using Android.App;
using Android.Content.PM;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Realwear.Activities
{
    /// <summary>
    /// Signing in again (device code or demo) after the session expired; once signed in, the screen
    /// closes and the person carries on where they were.
    /// </summary>
    [Activity(Theme = "@style/AppTheme", LaunchMode = LaunchMode.SingleTop)]
    public class ReauthenticationActivity : LoginActivity, INavigator
    {
        public new void Navigate<T>(object navigationObject = null) where T : BaseViewModel
        {
            Finish();
        }
    }
}
