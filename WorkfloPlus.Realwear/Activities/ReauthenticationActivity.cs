using Android.App;
using Android.Content.PM;
using Android.OS;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Realwear.Activities
{
    /// <summary>
    /// Signing in again (device code or demo) after the session expired: the sign-in counts as a
    /// reauthentication, so the device's data is kept, and the screen then closes and the person
    /// carries on where they were.
    /// </summary>
    [Activity(Theme = "@style/AppTheme", LaunchMode = LaunchMode.SingleTop)]
    public class ReauthenticationActivity : LoginActivity, INavigator
    {
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            await ViewModel.InitializeRealwearAsync();
        }

        public new void Navigate<T>(object navigationObject = null) where T : BaseViewModel
        {
            Finish();
        }
    }
}
