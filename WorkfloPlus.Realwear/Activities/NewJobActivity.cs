/*
 * Lists the workflows a new job can start from, using NewJobViewModel's WorkSummaries, and opens
 * job details when one is picked. The base list activity asks this class for a row count and each
 * row's text and detail by index. Changes to WorkSummaries redraw the list on the UI thread.
 * OnCreate registers the activity with the view model so the view model can call Navigate back on
 * it. Each resume re-initializes the view model, and each pause unsubscribes it.
 */
using Android.App;
using Android.OS;
using WorkfloPlus.Core.LocalizationStrings.Landing;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Realwear.Activities.Navigation;

namespace WorkfloPlus.Realwear.Activities
{
    /// <summary>
    /// The workflows a new job can be started from; picking one opens its job details.
    /// </summary>
    [Activity(Theme = "@style/AppTheme")]
    public class NewJobActivity : BaseListActivity<NewJobViewModel>, INavigator, IHostCapability
    {
        /// <summary>
        /// A null list counts as zero rows, so the list can be drawn before Initialize has filled
        /// WorkSummaries.
        /// </summary>
        protected override int ItemCount => ViewModel.WorkSummaries?.Count ?? 0;

        protected override string GetItemText(int index) => ViewModel.WorkSummaries[index].Title;

        protected override string GetItemDetail(int index) => WorkSummaryDetail(ViewModel.WorkSummaries[index]);

        protected override void OnItemSelected(int index) => ViewModel.WorkSummaryItemSelected(index);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel.RegisterHostCapability(this);
            ViewModel.TrackViewStartEvent();
            SetTitle(LandingStrings.NewJob);
            RefreshList();
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // This runs on every return to the foreground, not just the first, because OnPause
            // unsubscribes the view model each time the activity leaves.
            await ViewModel.Initialize();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.Unsubscribe();
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.WorkSummaries))
            {
                // The notification may arrive off the UI thread, so the redraw is posted to it
                // rather than run directly.
                RunOnUiThread(RefreshList);
            }
        }

        public void Navigate<TViewModel>(object navigationObject = null) where TViewModel : BaseViewModel
        {
            // Only job details navigation is handled; requests for any other view model type are
            // ignored.
            if (typeof(TViewModel) == typeof(JobDetailsViewModel))
            {
                // navigationObject must be a JobDetailsNavigation; any other type makes the cast
                // throw, while null passes through as null.
                StartActivity(JobDetailsActivityNavigation.CreateNavigationIntent(ViewModel.AnalyticsScreenName, this, (JobDetailsNavigation)navigationObject));
            }
        }
    }
}
