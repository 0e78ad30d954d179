/*
 * Lists finished jobs through the shared list base, which asks for the item count, text and detail
 * by index and reports picks and the action button back. OnResume initializes the view model and
 * refreshes with false, while the Sync button refreshes with true. WorkSummaries changes redraw
 * the list, and IsRefreshing keeps Sync disabled while a refresh runs. Navigate opens job details
 * only when asked for JobDetailsViewModel, passing the navigation object on as
 * JobDetailsNavigation.
 */
using Android.App;
using Android.OS;
using Presentation.Droid.Alerts;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.History;
using WorkfloPlus.Core.LocalizationStrings.Landing;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Realwear.Activities.Navigation;

namespace WorkfloPlus.Realwear.Activities.JobHistory
{
    /// <summary>
    /// Finished jobs; picking one opens its job details. "Sync" fetches them from the server.
    /// </summary>
    [Activity(Theme = "@style/AppTheme")]
    public class JobHistoryActivity : BaseListActivity<JobHistoryViewModel>, INavigator, IHostCapability, IAlert
    {
        /// <summary>
        /// A null list counts as zero items.
        /// </summary>
        protected override int ItemCount => ViewModel.WorkSummaries?.Count ?? 0;

        protected override string GetItemText(int index) => ViewModel.WorkSummaries[index].Title;

        protected override string GetItemDetail(int index) => WorkSummaryDetail(ViewModel.WorkSummaries[index]);

        protected override void OnItemSelected(int index) => ViewModel.WorkSummaryItemSelected(index);

        /// <summary>
        /// Sync passes true, unlike the refresh that runs on resume.
        /// </summary>
        protected override async void OnActionClicked() => await ViewModel.RefreshJobInstances(true);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel.RegisterHostCapability(this);
            ViewModel.TrackViewStartEvent();
            SetTitle(LandingStrings.HistoryRealwear);
            LabelEmpty.Text = HistoryStrings.NoJobs;
            ButtonAction.Text = GenericStrings.Sync;
            ButtonAction.Visibility = Android.Views.ViewStates.Visible;
            // Draws whatever WorkSummaries holds now; the refresh in OnResume updates it later
            // through ViewModel_PropertyChanged.
            RefreshList();
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // Runs on every resume, not only the first, so coming back from job details reloads
            // the list.
            await ViewModel.Initialize();
            await ViewModel.RefreshJobInstances(false);
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.WorkSummaries))
            {
                RunOnUiThread(RefreshList);
            }
            else if (e.PropertyName == nameof(ViewModel.IsRefreshing))
            {
                RunOnUiThread(() => ButtonAction.Enabled = !ViewModel.IsRefreshing);
            }
        }

        public void Navigate<TViewModel>(object navigationObject = null) where TViewModel : BaseViewModel
        {
            if (typeof(TViewModel) == typeof(JobDetailsViewModel))
            {
                // The analytics screen name of this view model is passed along with the navigation
                // object.
                StartActivity(JobDetailsActivityNavigation.CreateNavigationIntent(ViewModel.AnalyticsScreenName, this, (JobDetailsNavigation)navigationObject));
            }
        }

        public void ShowAlert(int id)
        {
            if (IsFinishing)
            {
                return;
            }

            // Every id not listed falls to the unknown refresh error. All of these alerts use the
            // Error title.
            var message = id switch
            {
                JobHistoryViewModel.AlertNetworkTimeout => GenericStrings.NetworkTimeout,
                JobHistoryViewModel.AlertNetworkError => GenericStrings.NetworkError,
                JobHistoryViewModel.AlertSyncInProgress => GenericStrings.DataSyncInProgress,
                _ => GenericStrings.UnknownErrorRefreshingList
            };
            RunOnUiThread(() => AlertFactory.GetAlert(this, GenericStrings.Error, message, GenericStrings.Ok).Show());
        }
    }
}
