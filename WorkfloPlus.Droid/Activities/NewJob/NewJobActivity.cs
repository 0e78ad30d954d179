/*
 * Lists the workflows a new job can be started from, in a RecyclerView whose adapter passes taps
 * back to the view model by position. Initialize runs on every OnResume and Unsubscribe on every
 * OnPause, so the list reloads each time the screen returns to the front and stops following
 * changes while hidden. WorkSummaries changes are handed to the adapter on the UI thread, and
 * Navigate opens the chosen workflow's details.
 */
using System.ComponentModel;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using WorkfloPlus.Core.LocalizationStrings.Landing;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Droid.Activities.Navigation;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace WorkfloPlus.Droid.Activities.NewJob
{
    /// <summary>
    /// The workflows to start a new job from, with their download state; a row opens its job
    /// details. The list follows downloads while the screen is in front.
    /// </summary>
    [Activity(Theme = "@style/AppTheme")]
    public class NewJobActivity : BaseActivity<NewJobViewModel>, INavigator, IHostCapability
    {
        private NewJobAdapter _adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_new_job);

            // Phones are held in portrait; tablets keep the system's orientation.
            if (!this.IsTablet())
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }

            SetupToolbar(FindViewById<Toolbar>(Resource.Id.toolbarNewJob), true, true, LandingStrings.NewJob);

            var list = FindViewById<RecyclerView>(Resource.Id.listNewJobs);
            list.SetLayoutManager(new LinearLayoutManager(this));
            // The adapter starts with no rows; they appear once Initialize raises a WorkSummaries
            // change.
            list.SetAdapter(_adapter = new NewJobAdapter(this, ViewModel));

            ViewModel.RegisterHostCapability(this);
            ViewModel.TrackViewStartEvent();
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // Runs on every resume, paired with Unsubscribe in OnPause, including the first resume
            // after OnCreate.
            await ViewModel.Initialize();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.Unsubscribe();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // The up arrow only finishes this screen, returning to whichever activity opened
                // it.
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public void Navigate<T>(object navigationObject = null) where T : BaseViewModel
        {
            if (typeof(T) == typeof(JobDetailsViewModel))
            {
                // navigationObject must be a JobDetailsNavigation; this screen's analytics name is
                // passed along with it.
                StartActivity(JobDetailsActivityNavigation.CreateNavigationIntent(ViewModel.AnalyticsScreenName, this, (JobDetailsNavigation)navigationObject));
            }
        }

        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NewJobViewModel.WorkSummaries))
            {
                // The adapter's list and its redraw touch views, so the update is posted to the UI
                // thread.
                RunOnUiThread(() => _adapter.UpdateWorkSummaries(ViewModel.WorkSummaries));
            }
        }
    }
}
