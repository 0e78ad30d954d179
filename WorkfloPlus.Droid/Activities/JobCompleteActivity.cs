/*
 * Offers the next actions once a job has finished. OnCreate binds the buttons and first shows them
 * in their not-loaded state, then awaits the view model's Initialize with the job instance id from
 * the intent. The display name it settles on, kept in _jobName, is what UpdateViews treats as the
 * sign that loading succeeded. Changes to DownloadStatus or IsBusy redraw the buttons on the UI
 * thread. The buttons and the back key forward to the view model, which calls back into Navigate
 * or ShowAlert, and Navigate always finishes this activity.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Autofac;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using Cyriro.Mobile.Application.Support.Logging;
using Presentation.Droid.Alerts;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Enumerations;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.JobComplete;
using WorkfloPlus.Core.LocalizationStrings.JobDetails;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Droid.Activities.Navigation;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace WorkfloPlus.Droid.Activities
{
    /// <summary>
    /// Shown when a job is finished: view its report, start the workflow again (at once, or from
    /// its details), or go back to the dashboard (also the back key).
    /// </summary>
    [Activity(Theme = "@style/AppTheme")]
    public class JobCompleteActivity : BaseActivity<JobCompleteViewModel>, INavigator, IAlert, IHostCapability
    {
        private TextView _labelJobName;
        private Button _buttonViewReport;
        private Button _buttonCancelReport;
        private Button _buttonStartNewJob;
        private Button _buttonRestartJob;
        private Button _buttonDashboard;
        /// <summary>
        /// Null until Initialize succeeds and stays null if it throws, which keeps the restart
        /// buttons hidden and the report button disabled.
        /// </summary>
        private string _jobName;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_job_complete);

            // Phones are held in portrait; tablets keep the system's orientation.
            if (!this.IsTablet())
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }

            SetupToolbar(FindViewById<Toolbar>(Resource.Id.toolbarJobComplete), false, false, JobCompleteStrings.Title);
            _labelJobName = FindViewById<TextView>(Resource.Id.labelJobCompleteName);
            _buttonViewReport = FindViewById<Button>(Resource.Id.buttonJobCompleteViewReport);
            _buttonCancelReport = FindViewById<Button>(Resource.Id.buttonJobCompleteCancelReport);
            _buttonStartNewJob = FindViewById<Button>(Resource.Id.buttonJobCompleteStartNewJob);
            _buttonRestartJob = FindViewById<Button>(Resource.Id.buttonJobCompleteRestartJob);
            _buttonDashboard = FindViewById<Button>(Resource.Id.buttonJobCompleteDashboard);

            _buttonViewReport.Text = JobDetails.ViewReportButtonText;
            _buttonCancelReport.Text = JobDetails.CancelDownload;
            _buttonStartNewJob.Text = JobCompleteStrings.StartNewJob;
            _buttonRestartJob.Text = JobDetails.RestartJobButtonText;
            _buttonDashboard.Text = JobCompleteStrings.MenuDashboard;

            ViewModel.RegisterHostCapability(this);
            // This first pass runs before loading: _jobName is still null, so the new job and
            // restart buttons are hidden and the report button is disabled until the second pass
            // below.
            UpdateViews();
            try
            {
                await ViewModel.Initialize(JobCompleteActivityNavigation.ExtractJobInstanceIdFromNavigationIntent(Intent));
                // An instance without its own name falls back to the workflow's name. For example,
                // an empty JobInstanceName with JobName "Survey" gives "Survey". If both are null,
                // _jobName stays null and the screen stays in its not-loaded state.
                _jobName = string.IsNullOrEmpty(ViewModel.JobInstanceName) ? ViewModel.JobName : ViewModel.JobInstanceName;
                // The view start is tracked only when loading succeeded, because a throw from
                // Initialize skips this line.
                ViewModel.TrackViewStartEvent();
            }
            catch (Exception ex)
            {
                // An unknown job instance (or its workflow gone): only the way out is offered.
                App.Container.Resolve<ILogger>().Error("Unable to load the completed job", ex);
            }
            // Runs whether or not loading threw, so the buttons match the final state: loaded, or
            // still only the way out.
            UpdateViews();
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Handlers are attached on each start and removed on each stop, so taps reach the view
            // model only between the two.
            _buttonViewReport.Click += ButtonViewReport_Click;
            _buttonCancelReport.Click += ButtonCancelReport_Click;
            _buttonStartNewJob.Click += ButtonStartNewJob_Click;
            _buttonRestartJob.Click += ButtonRestartJob_Click;
            _buttonDashboard.Click += ButtonDashboard_Click;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _buttonViewReport.Click -= ButtonViewReport_Click;
            _buttonCancelReport.Click -= ButtonCancelReport_Click;
            _buttonStartNewJob.Click -= ButtonStartNewJob_Click;
            _buttonRestartJob.Click -= ButtonRestartJob_Click;
            _buttonDashboard.Click -= ButtonDashboard_Click;
        }

        /// <summary>
        /// Back is routed through the view model, the same as the dashboard button, instead of
        /// finishing directly.
        /// </summary>
        public override void OnBackPressed()
        {
            ViewModel.HandleNavigateToDashboard();
        }

        public void Navigate<T>(object navigationObject = null) where T : BaseViewModel
        {
            // navigationObject must be a boxed Guid for the new instance, because the unboxing
            // cast throws on null or on any other type.
            if (typeof(T) == typeof(InJobViewModel))
            {
                StartActivity(InJobActivityNavigation.CreateNavigationIntent(this, (Guid)navigationObject));
            }
            else if (typeof(T) == typeof(JobDetailsViewModel))
            {
                // The details screen receives this screen's analytics name along with the
                // navigation object, which must be a JobDetailsNavigation.
                StartActivity(JobDetailsActivityNavigation.CreateNavigationIntent(ViewModel.AnalyticsScreenName, this, (JobDetailsNavigation)navigationObject));
            }
            else if (typeof(T) == typeof(LandingViewModel))
            {
                // The dashboard may not be below (a job opened from a link), so it is started;
                // ClearTop reuses it when it is.
                var intent = new Intent(this, typeof(LandingActivity));
                intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                StartActivity(intent);
            }

            // Every call ends here, including calls for a type not matched above, so this screen
            // is always finished after any navigation.
            Finish();
        }

        public void ShowAlert(int id)
        {
            // Alerts that arrive once the activity has begun finishing are dropped.
            if (IsFinishing)
                return;

            switch (id)
            {
                case JobCompleteViewModel.ShowUnableToCreateInstanceAlertId:
                    ShowMessage(JobDetails.UnableToStartJobTitle, JobDetails.UnableToStartJobInstanceErrorMessage);
                    break;
                case JobCompleteViewModel.ShowDataStillSyncingForReportAlertId:
                    ShowMessage(GenericStrings.DownloadReportStillSyncingJobTitle, GenericStrings.DownloadReportStillSyncingJobDescription);
                    break;
                case JobCompleteViewModel.ShowNewJobInstanceNameAlertId:
                    // This case is not a message: it opens the dialog that collects the new
                    // instance's name.
                    ShowJobNameDialog();
                    break;
                case JobCompleteViewModel.ReportDownloadFailedId:
                    ShowMessage(GenericStrings.DownloadFailedAlertTitle, GenericStrings.DownloadFailedAlertText);
                    break;
                case JobCompleteViewModel.ReportDownloadNotEnabledOnDemoAlertId:
                    ShowMessage(GenericStrings.Error, GenericStrings.ReportsNotAvailableOnDemoAccount);
                    break;
                case JobCompleteViewModel.WorkflowNotAvailableAlertId:
                    ShowMessage(GenericStrings.Error, JobDetails.WorkflowNotAvailableMessage);
                    break;
                case JobCompleteViewModel.DownloadReportNoApplicationToOpen:
                    ShowMessage(GenericStrings.Error, GenericStrings.NoAssociatedAppInstalled);
                    break;
            }
        }

        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only download state and the busy flag affect the buttons; other property changes are
            // ignored.
            if (e.PropertyName == nameof(JobCompleteViewModel.DownloadStatus) || e.PropertyName == nameof(JobCompleteViewModel.IsBusy))
            {
                RunOnUiThread(UpdateViews);
            }
        }

        private void UpdateViews()
        {
            // Skipped while finishing, when the views no longer need updating.
            if (IsFinishing)
                return;

            // While a download runs, the report button is hidden and the cancel button shown; in
            // every other state it is the reverse.
            var downloading = ViewModel.DownloadStatus == ReportDownloadStatus.Downloading;
            _buttonViewReport.Visibility = downloading ? ViewStates.Gone : ViewStates.Visible;
            _buttonCancelReport.Visibility = downloading ? ViewStates.Visible : ViewStates.Gone;

            // Until the job has loaded (or when it cannot be) only the way out is offered.
            var loaded = _jobName != null;
            // Restart needs both a loaded job and the view model not disabling it; the start-new
            // and restart buttons show and hide together.
            var canRestart = loaded && !ViewModel.DisableJobRestart;
            _buttonStartNewJob.Visibility = canRestart ? ViewStates.Visible : ViewStates.Gone;
            _buttonRestartJob.Visibility = canRestart ? ViewStates.Visible : ViewStates.Gone;
            _buttonViewReport.Enabled = loaded;
            // CompletedMessage is formatted with the chosen name; before loading, the label is
            // blank.
            _labelJobName.Text = loaded ? string.Format(JobCompleteStrings.CompletedMessage, _jobName) : string.Empty;
        }

        private void ShowMessage(string title, string message)
        {
            AlertFactory.GetAlert(this, title, message, GenericStrings.Ok).Show();
        }

        /// <summary>
        /// The new job's name, offered as the finished one's.
        /// </summary>
        private void ShowJobNameDialog()
        {
            // Inflated without a parent, since it becomes the dialog's content view.
            var view = LayoutInflater.Inflate(Resource.Layout.alert_edit_dialog_job_name, null);
            var inputJobName = view.FindViewById<EditText>(Resource.Id.editTextJobName);
            // The field is pre-filled with the finished instance's name, and the workflow name
            // appears as the hint once the field is emptied.
            inputJobName.Text = ViewModel.JobInstanceName;
            inputJobName.Hint = ViewModel.JobName;
            // The length filter caps input at 255 characters; longer typed or pasted text is cut
            // to that length.
            inputJobName.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(255) });

            using (var builder = new AlertDialog.Builder(this))
            {
                builder.SetTitle(JobDetails.NewJobName);
                builder.SetView(view);
                // OK passes the field's text, which may be empty, to CreateNewJobInstanceAsync.
                // The Cancel handler does nothing beyond the dialog closing.
                builder.SetPositiveButton(GenericStrings.Ok, async (sender, e) => await ViewModel.CreateNewJobInstanceAsync(inputJobName.Text));
                builder.SetNegativeButton(GenericStrings.Cancel, (sender, e) => { });
                builder.Create().Show();
            }
        }

        private async void ButtonViewReport_Click(object sender, EventArgs e)
        {
            await ViewModel.HandleDownloadReport();
        }

        private void ButtonCancelReport_Click(object sender, EventArgs e)
        {
            ViewModel.CancelReportDownload();
        }

        private async void ButtonStartNewJob_Click(object sender, EventArgs e)
        {
            // With job naming enabled, the user picks a name first through the dialog; otherwise
            // the instance is created at once with the parameterless overload.
            if (ViewModel.EnableJobNaming)
                ShowAlert(JobCompleteViewModel.ShowNewJobInstanceNameAlertId);
            else
                await ViewModel.CreateNewJobInstanceAsync();
        }

        private void ButtonRestartJob_Click(object sender, EventArgs e)
        {
            ViewModel.HandleRestartJob();
        }

        private void ButtonDashboard_Click(object sender, EventArgs e)
        {
            ViewModel.HandleNavigateToDashboard();
        }
    }
}
