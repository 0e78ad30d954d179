/*
 * Shows the user's scheduled jobs from ScheduleViewModel, with a Sync button under the list. Each
 * row shows a job's title and its local due date. Selecting a row calls ScheduledJobSelected, and
 * Sync calls RefreshJobInstances(true); each resume instead initializes the view model and
 * refreshes with false. Property changes redraw the list or enable the button, always on the UI
 * thread. After RegisterHostCapability in OnCreate, the view model reaches back through Navigate
 * and ShowAlert.
 */
using System.Globalization;
using Android.App;
using Android.OS;
using Presentation.Droid.Alerts;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.Schedule;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Realwear.Activities.Navigation;

namespace WorkfloPlus.Realwear.Activities.Schedule
{
    /// <summary>
    /// The jobs scheduled for the user; picking one opens its next task. "Sync" fetches the lists
    /// from the server.
    /// </summary>
    [Activity(Theme = "@style/AppTheme")]
    public class ScheduleActivity : BaseListActivity<ScheduleViewModel>, INavigator, IHostCapability, IAlert
    {
        /// <summary>
        /// This is virtual so a subclass can give the screen another title; OnCreate reads it once.
        /// </summary>
        protected virtual string TitleText => ScheduleStrings.ScheduledJobs;

        protected override int ItemCount => ViewModel.ScheduledJobs?.Count ?? 0;

        protected override string GetItemText(int index) => ViewModel.ScheduledJobs[index].Title;

        protected override string GetItemDetail(int index)
        {
            var job = ViewModel.ScheduledJobs[index];
            // A job without DueByDate gives a null date. Otherwise the date is shown in the
            // current culture's short date pattern ("d").
            var due = job.DueByDate?.ToLocalTime().ToString("d", CultureInfo.CurrentCulture);
            // For an overdue job with a due date, the detail is "<date> <overdue text>". For an
            // overdue job without one, Join gives a leading space, which Trim removes, leaving
            // just the overdue text. A job that is neither overdue nor dated shows no detail.
            return job.IsOverdue ? string.Join(" ", due, ScheduleStrings.Overdue).Trim() : due;
        }

        protected override async void OnItemSelected(int index) => await ViewModel.ScheduledJobSelected(index);

        /// <summary>
        /// Sync is the only caller that passes true; the resume path passes false.
        /// </summary>
        protected override async void OnActionClicked() => await ViewModel.RefreshJobInstances(true);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel.RegisterHostCapability(this);
            ViewModel.TrackViewStartEvent();
            SetTitle(TitleText);
            LabelEmpty.Text = ScheduleStrings.NoJobsDescription;
            ButtonAction.Text = GenericStrings.Sync;
            ButtonAction.Visibility = Android.Views.ViewStates.Visible;
            RefreshList();
        }

        protected override async void OnResume()
        {
            base.OnResume();
            ViewModel.Initialize();
            // OnPause unsubscribes the view model, so each resume initializes it again before
            // refreshing.
            await ViewModel.RefreshJobInstances(false);
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.Unsubscribe();
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change to either list redraws the screen.
            if (e.PropertyName == nameof(ViewModel.ScheduledJobs) || e.PropertyName == nameof(ViewModel.WorkSummaries))
            {
                RunOnUiThread(RefreshList);
            }
            else if (e.PropertyName == nameof(ViewModel.IsRefreshing))
            {
                // The Sync button is disabled while a refresh is running, so the button cannot
                // start a second one.
                RunOnUiThread(() => ButtonAction.Enabled = !ViewModel.IsRefreshing);
            }
        }

        public void Navigate<TViewModel>(object navigationObject = null) where TViewModel : BaseViewModel
        {
            if (typeof(TViewModel) == typeof(JobDetailsViewModel))
            {
                StartActivity(JobDetailsActivityNavigation.CreateNavigationIntent(ViewModel.AnalyticsScreenName, this, (JobDetailsNavigation)navigationObject));
            }
        }

        public void ShowAlert(int id)
        {
            // No dialog is shown for an activity that is finishing.
            if (IsFinishing)
            {
                return;
            }

            // The int id is cast to Alerts. Any value not listed, including ids unknown to the
            // enum, shows the generic list-refresh error.
            var message = (Alerts)id switch
            {
                Alerts.NetworkError => GenericStrings.NetworkError,
                Alerts.NetworkTimeout => GenericStrings.NetworkTimeout,
                Alerts.Syncing => GenericStrings.DataSyncInProgress,
                Alerts.NoTasksForScheduledJob => ScheduleStrings.ScheduledJobNoTasks,
                _ => GenericStrings.UnknownErrorRefreshingList
            };
            // The dialog is built and shown on the UI thread, since the view model may call
            // ShowAlert from elsewhere.
            RunOnUiThread(() => AlertFactory.GetAlert(this, GenericStrings.Error, message, GenericStrings.Ok).Show());
        }
    }
}
