/*
 * Shows one job's details in a tab strip (details, optional comments, optional description) with a
 * row of job and download actions, all driven by a shared view model. OnCreate reads the
 * navigation parameters and looks up the views. OnStart and OnStop attach and detach the click
 * handlers. OnResume initialises the view model and then redraws through UpdateView. Property
 * changes are sent to the UI thread and redraw only the affected part. The view model asks for
 * dialogs through ShowAlert ids and for screen changes through Navigate, while starting or
 * resuming a job first passes a one-time location permission check.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.Fragment.App;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using Cyriro.Mobile.Components.KeyValueStorage;
using Google.Android.Material.Tabs;
using Autofac;
using JetBrains.Annotations;
using Presentation.Droid.Alerts;
using WorkfloPlus.Core;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.JobDetails;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;
using WorkfloPlus.Realwear.Activities.Navigation;
using WorkfloPlus.Realwear.Fragments;

namespace WorkfloPlus.Realwear.Activities
{
    [Activity(Theme = "@style/AppTheme")]
    public class JobDetailsActivity : BaseActivity<JobDetailsViewModel>, IAlert, INavigator, TabLayout.IOnTabSelectedListener, IHostCapability
    {
        /// <summary>
        /// Passed to StartActivityForResult when opening the transfer screen; OnActivityResult
        /// matches it to close this screen once a transfer has succeeded.
        /// </summary>
        private const int TransferJobRequestCode = 1928;

        /// <summary>
        /// Four distinct request codes encode both the action (start or resume) and the permission
        /// (fine or coarse), so OnRequestPermissionsResult can tell which action to continue after
        /// the system prompt.
        /// </summary>
        private const int FineLocationPermissionStartJobRequestCode = 7681;
        private const int CoarseLocationPermissionStartJobRequestCode = 7682;
        private const int FineLocationPermissionResumeJobRequestCode = 7683;
        private const int CoarseLocationPermissionResumeJobRequestCode = 7684;
        /// <summary>
        /// Storage key whose presence alone is checked (ContainsKey); the stored value is never
        /// read back.
        /// </summary>
        private const string LocationPermissionRequested = "LocationPermissionRequested";

        private IKeyValueStorage _keyValueStorage;
        private Button _buttonStartJob;
        private Button _buttonAbandonJob;
        private Button _buttonResumeJob;
        private Button _buttonRestartJob;
        private Button _buttonTransferJob;
        private Button _buttonStartDownload;
        private Button _buttonCancelDownload;
        private Button _buttonStartDownloadReport;
        private Button _buttonCancelDownloadReport;
        private ImageView _imageProcessing;
        private LinearLayout _layoutSyncStatus;
        private ImageView _imageViewSyncingIcon;
        private ImageView _imageViewSyncPendingIcon;
        private TextView _labelSyncStatus;
        private Animation _animationSyncingIcon;

        /// <summary>
        /// Created once in OnCreate and swapped into the frame by SelectTab; all three share this
        /// activity's view model.
        /// </summary>
        private JobDetailsFragment _jobDetailsFragment;
        private JobDetailsTextFragment _jobDetailsCommentsFragment;
        private JobDetailsDescriptionFragment _jobDetailsDescriptionFragment;
        private TabLayout _tabControl;
        private JobDetailsNavigation _jobDetailsNavigation;
        private ProgressBar _progressBarUpdate;
        /// <summary>
        /// Non-null only while the abandon-reason dialog is open. ShowAbandonDialog builds a new
        /// dialog only when this is null, and DismissDialog resets it.
        /// </summary>
        private AlertDialog _alertAbandonReason;
        private EditText _editTextAbandonReason;
        private Button _buttonDialogPositive;
        private Button _buttonDialogNegative;
        private Button _buttonDialogNeutral;

        /// <summary>
        /// Position of the selected tab, where 0 is always the details tab; SetupTabControl resets
        /// it to 0 whenever the set of tabs is rebuilt.
        /// </summary>
        private int _selectedTab;
        /// <summary>
        /// Record which optional tabs currently exist, so SetupTabControl rebuilds the tab strip
        /// only when the view model's ShowComments or ShowAnyDescription differs from them.
        /// </summary>
        private bool _showingCommentsTab;
        private bool _showingDescriptionTab;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_job_details);
            ViewModel.RegisterHostCapability(this);

            // sourceScreenName is used only for the view-start tracking event;
            // _jobDetailsNavigation is kept for every later Initialize call and for creating the
            // job instance.
            JobDetailsActivityNavigation.ExtractParametersFromNavigationIntent(Intent, out var sourceScreenName,
                out _jobDetailsNavigation);

            var extraParams = ViewModel.GetViewStartTrackingEventProperties(sourceScreenName, _jobDetailsNavigation);
            ViewModel.TrackViewStartEvent(extraParams);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.Toolbar);
            // The toolbar gets an empty title; the job title is shown by the comments fragment
            // heading and the details fragment instead.
            SetupToolbar(toolbar, GenericStrings.NavigateBack, string.Empty, GenericStrings.ShowHelp);

            _buttonStartJob = FindViewById<Button>(Resource.Id.JobDetailsActivity_Button_StartJob);
            _buttonAbandonJob = FindViewById<Button>(Resource.Id.JobDetailsActivity_Button_Abandon);

            _buttonResumeJob = FindViewById<Button>(Resource.Id.JobDetailsActivity_Button_ResumeJob);
            _buttonRestartJob = FindViewById<Button>(Resource.Id.JobDetailsActivity_Button_RestartJob);
            _buttonTransferJob = FindViewById<Button>(Resource.Id.JobDetailsActivity_Button_TransferJob);
            _progressBarUpdate = FindViewById<ProgressBar>(Resource.Id.ProgressBar_UpdateSpinner);

            _buttonStartDownload = FindViewById<Button>(Resource.Id.JobDetailsActivity_Button_StartDownload);
            _buttonCancelDownload = FindViewById<Button>(Resource.Id.JobDetailsActivity_Button_CancelDownload);
            _buttonStartDownloadReport = FindViewById<Button>(Resource.Id.JobDetailsActivity_Button_StartDownloadReport);
            _buttonCancelDownloadReport = FindViewById<Button>(Resource.Id.JobDetailsActivity_Button_CancelDownloadReport);

            _imageProcessing = FindViewById<ImageView>(Resource.Id.JobDetailsActivity_Image_Processing);

            _layoutSyncStatus = FindViewById<LinearLayout>(Resource.Id.JobDetailsActivity_Layout_SyncStatus);
            _imageViewSyncingIcon = FindViewById<ImageView>(Resource.Id.JobDetailsActivity_Image_SyncingIcon);
            _imageViewSyncPendingIcon = FindViewById<ImageView>(Resource.Id.JobDetailsActivity_Image_SyncPendingIcon);
            _labelSyncStatus = FindViewById<TextView>(Resource.Id.JobDetailsActivity_Text_SyncStatus);
            // One animation instance is shared by the processing image and the syncing icon; each
            // is started or cleared separately by SetButtonVisibility and UpdateSyncStatus.
            _animationSyncingIcon = AnimationUtils.LoadAnimation(this, Resource.Animation.rotate);

            // Used only to store and check the location-permission flag in
            // RequestLocationPermissionsIfNotGranted.
            _keyValueStorage = App.Container.Resolve<IKeyValueStorage>();

            _jobDetailsFragment = new JobDetailsFragment(ViewModel);
            // The comments fragment also receives this activity; UpdateCommentsFragment later
            // fills its heading and text from the view model.
            _jobDetailsCommentsFragment = new JobDetailsTextFragment(ViewModel, this, JobDetails.CommentsTitle, JobDetails.FullCommentsButtonLabel);
            _jobDetailsDescriptionFragment = new JobDetailsDescriptionFragment(ViewModel);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Handlers are attached here and detached in OnStop, so each start/stop cycle adds
            // exactly one subscription per button and a restarted activity does not fire a handler
            // twice.
            _buttonResumeJob.Click += ButtonResumeJob_Click;
            _buttonAbandonJob.Click += ButtonAbandonJob_Click;
            _buttonStartJob.Click += ButtonStartJob_Click;
            _buttonRestartJob.Click += ButtonRestartJob_Click;
            _buttonTransferJob.Click += ButtonTransferJob_Click;
            _buttonCancelDownload.Click += ButtonCancelDownload_Click;
            _buttonStartDownload.Click += ButtonStartDownload_Click;
            _buttonStartDownloadReport.Click += ButtonStartDownloadReport_Click;
            _buttonCancelDownloadReport.Click += ButtonCancelDownloadReport_Click;
        }

        protected override void OnStop()
        {
            base.OnStop();

            // Leaving the visible state cancels any version download, report download and
            // downloaded-file processing.
            ViewModel.CancelVersionDownload();
            ViewModel.CancelDownloadReport();
            ViewModel.CancelDownloadedFileProcessing();

            _buttonResumeJob.Click -= ButtonResumeJob_Click;
            _buttonAbandonJob.Click -= ButtonAbandonJob_Click;
            _buttonStartJob.Click -= ButtonStartJob_Click;
            _buttonRestartJob.Click -= ButtonRestartJob_Click;
            _buttonTransferJob.Click -= ButtonTransferJob_Click;
            _buttonCancelDownload.Click -= ButtonCancelDownload_Click;
            _buttonStartDownload.Click -= ButtonStartDownload_Click;
            _buttonStartDownloadReport.Click -= ButtonStartDownloadReport_Click;
            _buttonCancelDownloadReport.Click -= ButtonCancelDownloadReport_Click;
        }

        protected override async void OnResume()
        {
            base.OnResume();

            // Initialize is awaited before UpdateView so the buttons, tabs and sync status read
            // fully loaded view model state; false here contrasts with the true passed when
            // JobUpdatedTime changes.
            await ViewModel.Initialize(_jobDetailsNavigation, false);
            UpdateView();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Only a transfer that returned Ok closes this screen; a cancelled transfer leaves the
            // user here, and other request codes are ignored.
            if (requestCode == TransferJobRequestCode && resultCode == Result.Ok)
            {
                Finish();
            }
        }

        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // The action continues whatever grantResults holds, so a denied prompt still starts or
            // resumes the job; the request code alone chooses start or resume.
            if (requestCode == FineLocationPermissionStartJobRequestCode || requestCode == CoarseLocationPermissionStartJobRequestCode)
            {
                await CreateJobInstanceAsync();
            }
            else if (requestCode == FineLocationPermissionResumeJobRequestCode || requestCode == CoarseLocationPermissionResumeJobRequestCode)
            {
                ViewModel.ResumeJobInstance();
            }
        }

        public void Navigate<T>(object navigationObject = null) where T : BaseViewModel
        {
            // Opening the in-job screen finishes this one so Back does not return to the details
            // of a job that is now running. navigationObject must be a boxed Guid here, since
            // unboxing null throws.
            if (typeof(T) == typeof(InJobViewModel))
            {
                var intent = InJobActivityNavigation.CreateNavigationIntent(this, (Guid)navigationObject);
                StartActivity(intent);

                Finish();
            }
            else if (typeof(T) == typeof(TransferJobViewModel))
            {
                // Expects a Tuple of job id and candidate users; any other object makes the
                // as-cast yield null and the following Item1 access throw.
                var navigationParams = navigationObject as Tuple<Guid, IList<User>>;
                var intent = TransferJobActivityNavigation.CreateNavigationIntent(this, navigationParams.Item1,
                    navigationParams.Item2);

                // Started for a result so OnActivityResult can close this screen after a
                // successful transfer.
                StartActivityForResult(intent, TransferJobRequestCode);
            }
            else if (typeof(T) == typeof(JobDetailsViewModel))
            {
                // Opens a new details screen on top of this one, reporting this screen's analytics
                // name as the source.
                var intent = JobDetailsActivityNavigation.CreateNavigationIntent(ViewModel.AnalyticsScreenName, this, (JobDetailsNavigation)navigationObject);
                StartActivity(intent);
            }
        }

        public void ShowAlert(int id)
        {
            // Alerts requested while the activity is closing are dropped so no dialog is attached
            // to a finishing window.
            if (IsFinishing)
            {
                return;
            }

            // The body is posted to the UI thread so ShowAlert can be called from view model code
            // running on any thread. Ids without a case are ignored.
            RunOnUiThread(() =>
            {
                switch (id)
                {
                    case AlertsConstants.SetupErrorAlert:
                        AlertFactory.GetAlert(this, GenericStrings.Error, JobDetails.UnableToStartJobInstanceErrorMessage, GenericStrings.Ok).Show();
                        break;
                    case AlertsConstants.JobDownloadFailed:
                        AlertFactory.GetAlert(this, GenericStrings.Error, JobDetails.DownloadJobFailedAlertMessage, GenericStrings.Ok).Show();
                        break;
                    case AlertsConstants.FailedStartAlert:
                        // The supplied action runs a job sync through UpdateJobsAsync.
                        AlertFactory.GetAlert(this, JobDetails.UnableToStartJobTitle, JobDetails.UnableToStartJobMessage, JobDetails.Update, null, GenericStrings.Cancel,
                            async () => { await UpdateJobsAsync(); }).Show();
                        break;
                    case AlertsConstants.JobVersionNotAvailable:
                        AlertFactory.GetAlert(this, JobDetails.UnableToStartJobTitle, JobDetails.JobVersionNotAvailableMessage, GenericStrings.Ok).Show();
                        break;
                    case AlertsConstants.WorkflowNotAvailable:
                        // Because the workflow cannot be used, the supplied action closes this
                        // screen.
                        AlertFactory.GetAlert(this, JobDetails.UnableToStartJobTitle, JobDetails.WorkflowNotAvailableMessage, GenericStrings.Ok, null, null, () =>
                        {
                            Finish();
                        }).Show();
                        break;
                    case AlertsConstants.JobStillSyncing:
                        AlertFactory.GetAlert(this, JobDetails.StillSyncingJobTitle, JobDetails.StillSyncingJobDescription, null, null, GenericStrings.Cancel).Show();
                        break;
                    case AlertsConstants.JobReportStillSyncing:
                        AlertFactory.GetAlert(this, GenericStrings.DownloadReportStillSyncingJobTitle, GenericStrings.DownloadReportStillSyncingJobDescription, GenericStrings.Ok).Show();
                        break;
                    case AlertsConstants.TransferJobFailedToRetrieveUserListAlert:
                        // The supplied action retries the whole transfer, which fetches the user
                        // list again.
                        AlertFactory.GetAlert(this, JobDetails.UnableToRetrieveUserListTitle, JobDetails.UnableToRetrieveUserListDescription, GenericStrings.Retry, null, GenericStrings.Cancel,
                            async () =>
                            {
                                await ViewModel.TransferJobAsync();
                            }).Show();
                        break;
                    case AlertsConstants.SystemNotSetup:
                        AlertFactory.GetAlert(this, GenericStrings.Error, GenericStrings.DataSyncInProgress, GenericStrings.Ok).Show();
                        break;
                    case AlertsConstants.ReportNotCachedAvailableToDownload:
                        AlertFactory.GetAlert(this, GenericStrings.ReportNotDownloaded, GenericStrings.ReportNotDownloadedMessage, GenericStrings.TryAgain, GenericStrings.Cancel).Show();
                        break;
                    case AlertsConstants.ReportFailedToDownload:
                        // The supplied action restarts the report download from the beginning.
                        AlertFactory.GetAlert(this, GenericStrings.DownloadFailedAlertTitle, GenericStrings.DownloadFailedAlertText, GenericStrings.TryAgain, GenericStrings.Cancel, null,
                            async () =>
                            {
                                await ViewModel.StartDownloadReportAsync();
                            }).Show();
                        break;
                    case AlertsConstants.DemoAccount:
                        AlertFactory.GetAlert(this, GenericStrings.Error, GenericStrings.ReportsNotAvailableOnDemoAccount, GenericStrings.Ok).Show();
                        break;
                    case AlertsConstants.LargeWorkflow:
                        // The supplied action calls StartDownloadAsync directly, so the size check
                        // made by the Start Download button is not repeated.
                        AlertFactory.GetAlert(this, JobDetails.LargeWorkflowAlertTitle,
                                JobDetails.LargeWorkflowAlertMessage,
                                GenericStrings.Ok, GenericStrings.Cancel, null,
                                async () => { await ViewModel.StartDownloadAsync(); })
                            .Show();
                        break;
                    // Abandon flow: AbandonJobStarted opens the reason dialog,
                    // AbandonJobInvalidReason opens it with the validation wording and warning
                    // tint, and AbandonJobAlertLastConfirmation abandons with a null reason.
                    case AlertsConstants.AbandonJobStarted:
                        ShowAbandonDialog();
                        break;
                    case AlertsConstants.AbandonJobInvalidReason:
                        ShowAbandonDialog(true);
                        break;
                    case AlertsConstants.AbandonJobAlertLastConfirmation:
                        AlertFactory.GetAlert(this, JobDetails.AbandonJobAlertTitle, JobDetails.AbandonJobConfirmMessage, GenericStrings.Ok,
                            GenericStrings.Cancel, null, async () =>
                            {
                                await AbandonJob();
                            }).Show();
                        break;
                }
            });
        }

        public void OnTabReselected(TabLayout.Tab tab)
        {

        }

        /// <summary>
        /// Stores the tapped position and shows its fragment; SetupTabControl then runs in case the
        /// available tabs changed, and if they did it moves the selection back to the first tab.
        /// </summary>
        public void OnTabSelected(TabLayout.Tab tab)
        {
            OnUserInteraction();
            _selectedTab = tab.Position;
            SelectTab();
            SetupTabControl();
        }

        public void OnTabUnselected(TabLayout.Tab tab)
        {

        }

        /// <summary>
        /// Each property change is handled on the UI thread and redraws only what it affects,
        /// except JobUpdatedTime, which reloads the view model and redraws everything.
        /// </summary>
        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (IsFinishing)
            {
                return;
            }

            RunOnUiThread(async () =>
            {
                // All nine action buttons follow IsBusy together, so no action can start while the
                // view model is busy; the spinner shows for the same period.
                if (e.PropertyName == nameof(ViewModel.IsBusy))
                {
                    _buttonStartJob.Enabled = !ViewModel.IsBusy;
                    _buttonAbandonJob.Enabled = !ViewModel.IsBusy;
                    _buttonStartDownload.Enabled = !ViewModel.IsBusy;
                    _buttonCancelDownload.Enabled = !ViewModel.IsBusy;
                    _buttonRestartJob.Enabled = !ViewModel.IsBusy;
                    _buttonResumeJob.Enabled = !ViewModel.IsBusy;
                    _buttonTransferJob.Enabled = !ViewModel.IsBusy;
                    _buttonStartDownloadReport.Enabled = !ViewModel.IsBusy;
                    _buttonCancelDownloadReport.Enabled = !ViewModel.IsBusy;

                    _progressBarUpdate.Visibility = ViewModel.IsBusy ? ViewStates.Visible : ViewStates.Gone;
                }
                else if (e.PropertyName == nameof(ViewModel.HasPendingSyncTasks) ||
                         e.PropertyName == nameof(ViewModel.IsSyncing))
                {
                    UpdateSyncStatus();
                }
                else if (e.PropertyName == nameof(ViewModel.JobUpdatedTime))
                {
                    // Re-initialises with true (OnResume passes false) before a full redraw, so
                    // tabs, texts and buttons reflect the updated job.
                    await ViewModel.Initialize(_jobDetailsNavigation, true);
                    UpdateView();
                }
                else if (e.PropertyName == nameof(ViewModel.FileDownloadProgress))
                {
                    // Not interested
                }
                else
                {
                    // Every other property is treated as possibly changing which buttons show,
                    // which also rebuilds the help command list.
                    SetButtonVisibility();
                }
            });
        }

        /// <summary>
        /// SetButtonText must run before SetButtonVisibility, because the help command list is
        /// built from the buttons' current Text.
        /// </summary>
        private void UpdateView()
        {
            SetButtonText();
            SetButtonVisibility();
            SetupTabControl();
            UpdateCommentsFragment();
            UpdateSyncStatus();
        }

        private void UpdateCommentsFragment()
        {
            _jobDetailsCommentsFragment.TextDetailActivityHeadingText = ViewModel.TitleDisplayText;
            _jobDetailsCommentsFragment.Text = ViewModel.CommentsText;
        }

        private void SetupTabControl()
        {
            // Becomes true when the tab strip is first created or when a rebuild resets the
            // selection; SelectTab is then called once at the end to load the matching fragment.
            var createTabs = false;

            // First call only: creates the strip with the details tab, which is never removed.
            if (_tabControl == null)
            {
                _tabControl = FindViewById<TabLayout>(Resource.Id.JobDetailsActivity_TabLayout);
                _tabControl.SetTabTextColors(ResourcesCompat.GetColor(Resources, Resource.Color.tabTextColour, null),
                    ResourcesCompat.GetColor(Resources, Resource.Color.tabTextColour, null));
                _tabControl.AddTab(_tabControl.NewTab().SetText(ViewModel.DetailsTitleText));
                _tabControl.AddOnTabSelectedListener(this);
                createTabs = true;
            }

            // Example: on first call with comments shown and no description, both flags are false,
            // so the strip is rebuilt as Details and Comments; _selectedTab is already 0, and
            // createTabs is true from creation, so the details fragment is loaded.
            if (_showingCommentsTab != ViewModel.ShowComments || _showingDescriptionTab != ViewModel.ShowAnyDescription)
            {
                // The listener is removed while tabs are removed and added, so that changes to the
                // selection during the rebuild do not call OnTabSelected, which would re-enter
                // this method.
                _tabControl.RemoveOnTabSelectedListener(this);
                // Removes every tab after the details tab at position 0 before adding the optional
                // ones back in a fixed order (comments, then description).
                while (_tabControl.TabCount > 1)
                {
                    _tabControl.RemoveTabAt(1);
                }

                _showingCommentsTab = false;
                _showingDescriptionTab = false;

                if (ViewModel.ShowComments)
                {
                    _tabControl.AddTab(_tabControl.NewTab().SetText(ViewModel.CommentsTitleText));
                    _showingCommentsTab = true;
                }

                if (ViewModel.ShowAnyDescription)
                {
                    _tabControl.AddTab(_tabControl.NewTab().SetText(ViewModel.DescriptionTitleText));
                    _showingDescriptionTab = true;
                }

                _tabControl.AddOnTabSelectedListener(this);

                // If the tabs are refreshed, make sure it shows the first one
                if (_selectedTab != 0)
                {
                    _selectedTab = 0;
                    createTabs = true;
                }
            }

            if (createTabs)
            {
                SelectTab();
            }
        }

        /// <summary>
        /// Appends to the caller's list of visible button labels (a null list is replaced by a new
        /// one): Back, the title of each visible tab, then the description headings. Example: with
        /// comments hidden and tab 1 selected, the two description headings are left out; with
        /// comments shown, they are added whatever tab is selected.
        /// </summary>
        private void SetHelp(IList<string> existingHelpCommands)
        {
            var helpCommands = existingHelpCommands ?? new List<string>();

            helpCommands.Add(GenericStrings.NavigateBack);
            helpCommands.Add(ViewModel.DetailsTitleText);

            if (ViewModel.ShowComments)
            {
                helpCommands.Add(ViewModel.CommentsTitleText);
            }

            if (ViewModel.ShowAnyDescription)
            {
                helpCommands.Add(ViewModel.DescriptionTitleText);
            }

            if (_selectedTab != 1 || ViewModel.ShowComments)
            {
                if (ViewModel.ShowScheduledDescription)
                {
                    helpCommands.Add(JobDetails.ScheduledJobDescriptionTitle);
                }

                if (ViewModel.ShowDescription)
                {
                    helpCommands.Add(JobDetails.WorkflowDescriptionTitle);
                }
            }

            SetHelpCommands(helpCommands);
        }

        /// <summary>
        /// Maps the tab position to a fragment. The comments fragment is used only when comments
        /// are shown. Any other position, including the comments position when comments are hidden,
        /// loads the description fragment, because the description tab then sits at position 1.
        /// </summary>
        private void SelectTab()
        {
            AndroidX.Fragment.App.Fragment fragment;
            if (_selectedTab == JobDetailsViewModel.DetailsTab)
            {
                fragment = _jobDetailsFragment;
            }
            else if (_selectedTab == JobDetailsViewModel.CommentsTab && ViewModel.ShowComments)
            {
                fragment = _jobDetailsCommentsFragment;
            }
            else
            {
                fragment = _jobDetailsDescriptionFragment;
            }

            // CommitAllowingStateLoss lets this run from async callbacks after the activity state
            // is saved without throwing, at the cost of the change possibly being lost on state
            // restore.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.JobDetailsActivity_Frame, fragment)
                .CommitAllowingStateLoss();
        }

        private async void ButtonTransferJob_Click(object sender, EventArgs e)
        {
            await ViewModel.TransferJobAsync();
        }

        private async void ButtonStartJob_Click(object sender, EventArgs e)
        {
            await StartJob();
        }

        private void ButtonRestartJob_Click(object sender, EventArgs e)
        {
            RestartJob();
        }

        private void ButtonResumeJob_Click(object sender, EventArgs e)
        {
            // Resumes at once only when the check returns true; otherwise a permission prompt was
            // raised and OnRequestPermissionsResult resumes instead.
            if (RequestLocationPermissionsIfNotGranted(false))
            {
                ViewModel.ResumeJobInstance();
            }
        }

        private void ButtonAbandonJob_Click(object sender, EventArgs e)
        {
            OnUserInteraction();
            // Starts the view model's abandon flow, which reports back through the AbandonJob
            // ShowAlert ids.
            ViewModel.AbandonJobInstance();
        }

        private async Task StartJob()
        {
            // As with resume, a false result means the job is created later from
            // OnRequestPermissionsResult.
            if (RequestLocationPermissionsIfNotGranted(true))
            {
                await CreateJobInstanceAsync();
            }
        }

        /// <summary>
        /// Starts the job as Start Job does, also after the location permission prompt. The
        /// metadata is copied, so changes made by the view model do not reach
        /// _jobDetailsNavigation. A null title becomes empty.
        /// </summary>
        private Task CreateJobInstanceAsync()
        {
            var parameters = _jobDetailsNavigation.Metadata != null
                ? new Dictionary<string, string>(_jobDetailsNavigation.Metadata)
                : new Dictionary<string, string>();
            return ViewModel.CreateNewJobInstanceAsync(_jobDetailsNavigation.Title ?? string.Empty, parameters);
        }

        private void RestartJob()
        {
            ViewModel.HandleRestartJob();
        }

        /// <summary>
        /// Returns true when LocationPermissionRequested was already stored by an earlier call (the
        /// permission status is not checked then) or when both permissions are already granted.
        /// Otherwise a permission request is made, and the start or resume continues from
        /// OnRequestPermissionsResult.
        /// </summary>
        private bool RequestLocationPermissionsIfNotGranted(bool isStartJob)
        {
            var granted = false;
            var locationPermissionAlreadyRequested = _keyValueStorage.ContainsKey(LocationPermissionRequested);

            // The start or resume codes are chosen so the permission callback can continue the
            // right action.
            var fineRequestCode = isStartJob ? FineLocationPermissionStartJobRequestCode : FineLocationPermissionResumeJobRequestCode;
            var coarseRequestCode = isStartJob ? CoarseLocationPermissionStartJobRequestCode : CoarseLocationPermissionResumeJobRequestCode;

            var fineLocationPermissionStatus = ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessFineLocation);

            // At most one permission is requested per call: fine first, and coarse only when fine
            // is already granted. Example: first start with fine not granted requests fine with
            // FineLocationPermissionStartJobRequestCode and returns false; the callback then
            // creates the job.
            if (locationPermissionAlreadyRequested)
            {
                granted = true;
            }
            else if (fineLocationPermissionStatus != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new[] { Manifest.Permission.AccessFineLocation }, fineRequestCode);
            }
            else if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new[] { Manifest.Permission.AccessCoarseLocation }, coarseRequestCode);
            }
            else
            {
                granted = true;
            }

            // Saved on every call, so every later call takes the locationPermissionAlreadyRequested branch.
            _keyValueStorage.SaveObject(LocationPermissionRequested, true, true);
            return granted;
        }

        private async void ButtonCancelDownload_Click(object sender, EventArgs e)
        {
            OnUserInteraction();
            await ViewModel.CancelDownloadAsync();
        }


        private async void ButtonStartDownload_Click(object sender, EventArgs e)
        {
            OnUserInteraction();
            // The size-checked download; the LargeWorkflow alert's action goes straight to
            // StartDownloadAsync.
            await ViewModel.StartDownloadWithSizeCheckAsync();
        }

        private async void ButtonStartDownloadReport_Click(object sender, EventArgs e)
        {
            await ViewModel.StartDownloadReportAsync();
        }

        private void ButtonCancelDownloadReport_Click(object sender, EventArgs e)
        {
            ViewModel.CancelDownloadReport();
        }

        /// <summary>
        /// Visibility is set for every control before the help commands are gathered, because
        /// AddHelpCommandIfVisible reads each button's current visibility.
        /// </summary>
        private void SetButtonVisibility()
        {
            var helpCommands = new List<string>();

            _buttonStartJob.Visibility = ViewModel.ShowStartJobButton ? ViewStates.Visible : ViewStates.Gone;
            _buttonResumeJob.Visibility = ViewModel.ShowResumeJobButton ? ViewStates.Visible : ViewStates.Gone;
            _buttonRestartJob.Visibility = ViewModel.ShowRestartJobButton ? ViewStates.Visible : ViewStates.Gone;
            _buttonAbandonJob.Visibility = ViewModel.ShowAbandonJobButton ? ViewStates.Visible : ViewStates.Gone;
            _buttonStartDownloadReport.Visibility = ViewModel.ShowStartDownloadReport ? ViewStates.Visible : ViewStates.Gone;
            _buttonCancelDownloadReport.Visibility = ViewModel.ShowCancelDownloadReport ? ViewStates.Visible : ViewStates.Gone;
            _buttonTransferJob.Visibility = ViewModel.ShowTransferJobButton ? ViewStates.Visible : ViewStates.Gone;
            _buttonCancelDownload.Visibility = ViewModel.ShowCancelDownloadButton ? ViewStates.Visible : ViewStates.Gone;
            _buttonStartDownload.Visibility = ViewModel.ShowStartDownloadButton ? ViewStates.Visible : ViewStates.Gone;
            _imageProcessing.Visibility = ViewModel.ShowProcessingImage ? ViewStates.Visible : ViewStates.Gone;

            // Start or stop the rotate animation for processing image
            if (_imageProcessing.Visibility == ViewStates.Visible)
            {
                _imageProcessing.StartAnimation(_animationSyncingIcon);
            }
            else
            {
                _imageProcessing.ClearAnimation();
            }

            AddHelpCommandIfVisible(_buttonStartJob, helpCommands);
            AddHelpCommandIfVisible(_buttonResumeJob, helpCommands);
            AddHelpCommandIfVisible(_buttonRestartJob, helpCommands);
            AddHelpCommandIfVisible(_buttonAbandonJob, helpCommands);
            AddHelpCommandIfVisible(_buttonStartDownloadReport, helpCommands);
            AddHelpCommandIfVisible(_buttonCancelDownloadReport, helpCommands);
            AddHelpCommandIfVisible(_buttonTransferJob, helpCommands);
            AddHelpCommandIfVisible(_buttonCancelDownload, helpCommands);
            AddHelpCommandIfVisible(_buttonStartDownload, helpCommands);

            // The list passed on holds only the visible buttons' labels; SetHelp appends the
            // navigation and tab commands.
            SetHelp(helpCommands);
        }

        /// <summary>
        /// Uses the button's current Text, so a label shows up in help only after SetButtonText has
        /// filled it in.
        /// </summary>
        private void AddHelpCommandIfVisible([NotNull] Button button, [NotNull] List<string> helpCommands)
        {
            if (button.Visibility == ViewStates.Visible)
            {
                helpCommands.Add(button.Text);
            }
        }

        private void SetButtonText()
        {
            _buttonStartJob.Text = ViewModel.StartJobButtonText;
            _buttonAbandonJob.Text = ViewModel.AbandonJobButtonText;
            _buttonResumeJob.Text = ViewModel.ResumeJobButtonText;
            _buttonRestartJob.Text = ViewModel.RestartJobButtonText;
            _buttonStartDownloadReport.Text = ViewModel.ViewReportButtonText;
            _buttonCancelDownloadReport.Text = ViewModel.CancelButtonText;
            _buttonTransferJob.Text = ViewModel.TransferJobButtonText;
            _buttonCancelDownload.Text = ViewModel.CancelDownloadButtonText;
            _buttonStartDownload.Text = ViewModel.DownloadJobButtonText;
        }

        /// <summary>
        /// Redrawn on HasPendingSyncTasks and IsSyncing changes and by UpdateView; the syncing and
        /// pending icons follow separate view model flags.
        /// </summary>
        private void UpdateSyncStatus()
        {
            _labelSyncStatus.Text = ViewModel.SyncStatusText;
            _layoutSyncStatus.Visibility = ViewModel.ShowSyncStatus ? ViewStates.Visible : ViewStates.Gone;
            _imageViewSyncingIcon.Visibility = ViewModel.ShowSyncIcon ? ViewStates.Visible : ViewStates.Gone;
            _imageViewSyncPendingIcon.Visibility = ViewModel.ShowSyncPendingIcon ? ViewStates.Visible : ViewStates.Gone;

            // Start or stop the rotate animation for the syncing image
            if (_imageViewSyncingIcon.Visibility == ViewStates.Visible)
            {
                _imageViewSyncingIcon.StartAnimation(_animationSyncingIcon);
            }
            else
            {
                _imageViewSyncingIcon.ClearAnimation();
            }
        }

        private async Task UpdateJobsAsync()
        {
            await ViewModel.SyncJobsAsync();
        }

        /// <summary>
        /// Builds and shows the dialog only when none is open. Title and message are fixed at build
        /// time, so the validation wording appears only on a newly built dialog. The positive
        /// button dismisses the dialog before abandoning, so an invalid reason normally leads to a
        /// fresh dialog built with failedValidation true.
        /// </summary>
        private void ShowAbandonDialog(bool failedValidation = false)
        {
            if (_alertAbandonReason == null)
            {
                using (var alertBuilder = new AlertDialog.Builder(this))
                {
                    alertBuilder.SetTitle(failedValidation ? GenericStrings.InvalidInput : JobDetails.AbandonJobAlertTitle);
                    alertBuilder.SetMessage(failedValidation ? GenericStrings.EnterAtLeastFourCharacters : JobDetails.AbandonJobAlertMessage);
                    // Not cancelable, so the dialog closes only through its buttons, which all
                    // pass through DismissDialog or keep it open; that keeps _alertAbandonReason
                    // in step with what is on screen.
                    alertBuilder.SetCancelable(false);
                    var editInputView = LayoutInflater.Inflate(Resource.Layout.abandon_alert, null);
                    _editTextAbandonReason = editInputView.FindViewById<EditText>(Resource.Id.EditText_AbandonReason);
                    _editTextAbandonReason.Hint = JobDetails.AbandonJobAlertHint;
                    alertBuilder.SetView(editInputView);
                    alertBuilder.SetOnItemSelectedListener(null);
                    // Null handlers here, with the real ones attached to the Button views after
                    // Show. A dialog handler would dismiss the dialog on any click, but the
                    // Keyboard button must leave it open.
                    alertBuilder.SetPositiveButton(GenericStrings.Confirm, (EventHandler<DialogClickEventArgs>)null);
                    alertBuilder.SetNegativeButton(GenericStrings.Keyboard, (EventHandler<DialogClickEventArgs>)null);
                    alertBuilder.SetNeutralButton(GenericStrings.Cancel, (EventHandler<DialogClickEventArgs>)null);
                    _alertAbandonReason = alertBuilder.Create();
                }

                // GetButton returns the buttons only after the dialog is shown, so Show must come
                // before these lookups.
                _alertAbandonReason.Show();

                _buttonDialogPositive = _alertAbandonReason.GetButton((int)DialogButtonType.Positive);
                _buttonDialogNegative = _alertAbandonReason.GetButton((int)DialogButtonType.Negative);
                _buttonDialogNeutral = _alertAbandonReason.GetButton((int)DialogButtonType.Neutral);

                _buttonDialogPositive.Click += ButtonDialogPositive_Click;
                _buttonDialogNegative.Click += ButtonDialogNegative_Click;
                _buttonDialogNeutral.Click += ButtonDialogNeutral_Click;
            }
            
            // Runs for both new and already-open dialogs: the reason field is tinted with the
            // warning colour after a failed validation and untinted otherwise.
            if (failedValidation)
            {
                var warningColor = ContextCompat.GetColor(this, Resource.Color.warningColour);
                _editTextAbandonReason.Background.ApplyColourFilter(warningColor);
            }
            else
            {
                _editTextAbandonReason.Background.ClearColorFilter();
            }
        }

        private async void ButtonDialogPositive_Click(object sender, EventArgs e)
        {
            // The dialog is dismissed and nulled before the abandon is awaited, so an
            // invalid-reason alert raised during the call builds a new dialog instead of reusing
            // this one.
            DismissDialog();
            await AbandonJob(_editTextAbandonReason.Text);
        }

        /// <summary>
        /// A null reason comes from the last-confirmation alert. The screen closes only when the
        /// view model confirms the abandon; otherwise it stays open and any follow-up comes through
        /// ShowAlert.
        /// </summary>
        private async Task AbandonJob(string abandonReason = null)
        {
            if (await ViewModel.ConfirmAbandonJobInstanceAsync(abandonReason))
            {
                Finish();
            }
        }

        /// <summary>
        /// The Keyboard button focuses the reason field and opens the soft keyboard without closing
        /// the dialog.
        /// </summary>
        private void ButtonDialogNegative_Click(object sender, EventArgs e)
        {
            _editTextAbandonReason.RequestFocus();
            var imm = (InputMethodManager)this.GetSystemService(Context.InputMethodService);
            imm.ShowSoftInput(_editTextAbandonReason, 0);
        }

        private void ButtonDialogNeutral_Click(object sender, EventArgs e)
        {
            DismissDialog();
        }

        /// <summary>
        /// Must run only while the dialog is open, since it uses the button fields set when it was
        /// shown. Handlers are detached before dismissal, and the field is nulled so the next
        /// ShowAbandonDialog builds a new dialog.
        /// </summary>
        private void DismissDialog()
        {
            _buttonDialogPositive.Click -= ButtonDialogPositive_Click;
            _buttonDialogNegative.Click -= ButtonDialogNegative_Click;
            _buttonDialogNeutral.Click -= ButtonDialogNeutral_Click;

            _alertAbandonReason.Dismiss();
            _alertAbandonReason = null;
        }
    }
}
