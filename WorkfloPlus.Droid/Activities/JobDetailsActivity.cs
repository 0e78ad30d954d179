/*
 * Shows the details of a single job and lets the user start, resume, download, abandon, transfer
 * or restart it, with every decision about what is shown read from JobDetailsViewModel. OnCreate
 * binds views, reads the navigation parameters from the intent, registers this activity with the
 * view model and records the view start. OnResume awaits the view model's Initialize and then
 * fills text, buttons, status icon and sync state. After that, ViewModel_PropertyChanged
 * re-renders only the affected parts on the UI thread. ShowAlert and Navigate<T> turn an alert id
 * or a target view model type into a dialog or a new activity, and starting or resuming a job may
 * first detour through a location permission request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Autofac;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.Core.Graphics.Drawable;
using AndroidX.Core.Graphics;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using Cyriro.Mobile.Components.KeyValueStorage;
using Cyriro.Mobile.Models.Job;
using Presentation.Droid.Alerts;
using WorkfloPlus.Core;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.JobDetails;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;
using WorkfloPlus.Droid.Activities.Navigation;
using Activity = Android.App.Activity;

namespace WorkfloPlus.Droid.Activities
{
    /// <summary>
    /// AdjustPan pans the window instead of resizing it when the soft keyboard opens, so the layout
    /// stays put while typing in the job name or abandon reason dialogs.
    /// </summary>
    [Activity(Theme = "@style/AppTheme", WindowSoftInputMode = SoftInput.AdjustPan)]
    public class JobDetailsActivity : BaseActivity<JobDetailsViewModel>, IAlert, IHostCapability, INavigator
    {
        /// <summary>
        /// Passed to StartActivityForResult for the transfer screen; OnActivityResult closes this
        /// screen only when a result with this code comes back as Result.Ok.
        /// </summary>
        private const int TransferJobRequestCode = 1928;
        /// <summary>
        /// The four location codes split start from resume and fine from coarse, so
        /// OnRequestPermissionsResult can tell which action to continue; it never reads
        /// grantResults, so the action goes ahead whether or not the user granted the permission.
        /// </summary>
        private const int FineLocationPermissionStartJobRequestCode = 7681;
        private const int CoarseLocationPermissionStartJobRequestCode = 7682;
        private const int FineLocationPermissionResumeJobRequestCode = 7683;
        private const int CoarseLocationPermissionResumeJobRequestCode = 7684;
        /// <summary>
        /// Storage key whose text equals its own name through nameof; only its presence is tested
        /// with ContainsKey, the stored bool value is never read back.
        /// </summary>
        private const string LocationPermissionRequested = nameof(LocationPermissionRequested);

        /// <summary>
        /// Resolved from App.Container at the end of OnCreate, so it is null if anything reaches
        /// the permission check earlier.
        /// </summary>
        private IKeyValueStorage _keyValueStorage;

        private Button _buttonStartJob;
        private Button _buttonResumeJob;
        private Button _buttonStartDownload;
        private Button _buttonCancelDownload;
        private Button _buttonStartDownloadReport;
        private Button _buttonCancelDownloadReport;
        private Button _buttonAbandonJob;

        /// <summary>
        /// Null until OnCreateOptionsMenu has run, which can be after the first SetButtonVisibility
        /// and property changes; every use therefore goes through ?. calls.
        /// </summary>
        private IMenuItem _menuAbandonJob;
        private IMenuItem _menuRestartJob;
        private IMenuItem _menuTransferJob;

        private TextView _labelTitle;
        private TextView _labelScheduledJobDescriptionValue;
        private TextView _labelScheduledJobDescriptionTitle;
        private TextView _labelVersionValue;
        private TextView _labelVersionTitle;
        private TextView _labelScheduledTitle;
        private TextView _labelScheduledValue;
        private TextView _labelOverdueText;
        private TextView _labelTemplateValue;
        private TextView _labelTemplateTitle;
        private TextView _labelAuthorValue;
        private TextView _labelAuthorTitle;
        private TextView _labelSizeValue;
        private TextView _labelSizeTitle;
        private TextView _labelCommentsValue;
        private TextView _labelCommentsTitle;
        private TextView _labelDescriptionValue;
        private TextView _labelDescriptionTitle;
        private TextView _labelStatus;
        private TextView _labelSyncStatus;
        private TextView _labelWorkflowNotAvailable;

        private LinearLayout _layoutScheduledContent;
        private LinearLayout _layoutSyncStatus;

        private ImageView _imageJobStatus;
        private ImageView _imageProcessing;
        private ImageView _imageViewSyncStatusIcon;
        private ImageView _imageViewSyncPendingIcon;
        private ImageView _imageProgressIndicator;
        private RelativeLayout _layoutProgress;
        private LinearLayout _layoutBottomNavigation;

        /// <summary>
        /// Filled from the intent in OnCreate; its Title and Metadata seed new job instances, and
        /// the whole object is handed to ViewModel.Initialize on each refresh.
        /// </summary>
        private JobDetailsNavigation _jobDetailsNavigation;

        /// <summary>
        /// One animation instance drives the busy indicator, the processing image and the sync icon
        /// alike.
        /// </summary>
        private Animation _animationSyncingIcon;
        
        private AndroidX.AppCompat.Widget.Toolbar _toolbar;

        /// <summary>
        /// Non-null only while the abandon reason dialog is open; DismissDialog sets it back to
        /// null so the next ShowAbandonDialog builds a fresh dialog.
        /// </summary>
        private AlertDialog _alertAbandonReason;
        private EditText _editTextAbandonReason;
        private Button _buttonDialogPositive;
        private Button _buttonDialogNegative;
        private LinearLayout _layoutWorkflowNotAvailable;
        private LinearLayout _layoutWorkflowIsAvailable;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_job_details);

            // Phones are locked to portrait; tablets keep whatever orientation the system allows.
            if (!this.IsTablet())
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }
            
            _labelTitle = FindViewById<TextView>(Resource.Id.labelTitle);
            _labelVersionTitle = FindViewById<TextView>(Resource.Id.labelVersionTitle);
            _labelVersionValue = FindViewById<TextView>(Resource.Id.labelVersionValue);
            _labelScheduledTitle = FindViewById<TextView>(Resource.Id.labelScheduledTitle);
            _labelScheduledValue = FindViewById<TextView>(Resource.Id.labelScheduledValue);
            _labelOverdueText = FindViewById<TextView>(Resource.Id.labelOverdueText);
            _labelTemplateTitle = FindViewById<TextView>(Resource.Id.labelTemplateTitle);
            _labelTemplateValue = FindViewById<TextView>(Resource.Id.labelTemplateValue);
            _labelAuthorTitle = FindViewById<TextView>(Resource.Id.labelAuthorTitle);
            _labelAuthorValue = FindViewById<TextView>(Resource.Id.labelAuthorValue);
            _labelSizeTitle = FindViewById<TextView>(Resource.Id.labelSizeTitle);
            _labelSizeValue = FindViewById<TextView>(Resource.Id.labelSizeValue);
            _labelDescriptionTitle = FindViewById<TextView>(Resource.Id.labelDescriptionTitle);
            _labelDescriptionValue = FindViewById<TextView>(Resource.Id.labelDescriptionValue);
            _labelScheduledJobDescriptionTitle = FindViewById<TextView>(Resource.Id.labelScheduledJobDescriptionTitle);
            _labelScheduledJobDescriptionValue = FindViewById<TextView>(Resource.Id.labelScheduledJobDescriptionValue);
            _labelCommentsTitle = FindViewById<TextView>(Resource.Id.labelCommentsTitle);
            _labelCommentsValue = FindViewById<TextView>(Resource.Id.labelCommentsValue);
            _labelStatus = FindViewById<TextView>(Resource.Id.labelStatus);
            _labelSyncStatus = FindViewById<TextView>(Resource.Id.labelSyncStatus);
            _labelWorkflowNotAvailable = FindViewById<TextView>(Resource.Id.labelWorkflowNotAvailable);
            
            _layoutScheduledContent = FindViewById<LinearLayout>(Resource.Id.layoutScheduledContent);
            _layoutSyncStatus = FindViewById<LinearLayout>(Resource.Id.layoutSyncStatus);
            
            _toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbarJobDetail);

            _imageJobStatus = FindViewById<ImageView>(Resource.Id.imageJobStatus);
            _imageViewSyncPendingIcon = FindViewById<ImageView>(Resource.Id.imageViewSyncPendingIcon);
            _imageViewSyncStatusIcon = FindViewById<ImageView>(Resource.Id.imageViewSyncStatusIcon);

            _buttonStartJob = FindViewById<Button>(Resource.Id.buttonStartJob);
            _buttonResumeJob = FindViewById<Button>(Resource.Id.buttonResumeJob);
            _buttonStartDownload = FindViewById<Button>(Resource.Id.buttonStartDownload);
            _buttonCancelDownload = FindViewById<Button>(Resource.Id.buttonCancelDownload);
            _buttonStartDownloadReport = FindViewById<Button>(Resource.Id.buttonStartDownloadReport);
            _buttonCancelDownloadReport = FindViewById<Button>(Resource.Id.buttonCancelDownloadReport);
            _buttonAbandonJob = FindViewById<Button>(Resource.Id.buttonAbandonJob);

            _imageProcessing = FindViewById<ImageView>(Resource.Id.imageProcessing);
            _imageProgressIndicator = FindViewById<ImageView>(Resource.Id.imageProgressIndicator);
            _animationSyncingIcon = AnimationUtils.LoadAnimation(this, Resource.Animation.syncing_icon_animation);
            _layoutProgress = FindViewById<RelativeLayout>(Resource.Id.layoutProgress);
            _layoutBottomNavigation = FindViewById<LinearLayout>(Resource.Id.layoutBottomNavigation);
            _layoutWorkflowNotAvailable = FindViewById<LinearLayout>(Resource.Id.layoutWorkflowNotAvailable);
            _layoutWorkflowIsAvailable = FindViewById<LinearLayout>(Resource.Id.layoutWorkflowIsAvailable);

            SetupToolbar(_toolbar, true, true, ViewModel.JobDetailsTitleText);
            
            // Registers this activity with the view model through the IHostCapability interface it
            // implements.
            ViewModel.RegisterHostCapability(this);

            // The source screen name is only used for the view start tracking event; the
            // navigation object is kept for the rest of the activity's life.
            JobDetailsActivityNavigation.ExtractParametersFromNavigationIntent(Intent, out var sourceScreenName,
                out _jobDetailsNavigation);

            var properties = ViewModel.GetViewStartTrackingEventProperties(sourceScreenName, _jobDetailsNavigation);
            ViewModel.TrackViewStartEvent(properties);
            
            _keyValueStorage = App.Container.Resolve<IKeyValueStorage>();

            // Buttons get their text once here and a first visibility pass before Initialize has
            // run; menu items are still null at this point, so their updates are skipped.
            SetButtonText();
            SetButtonVisibility();
        }

        /// <summary>
        /// Runs on every return to the screen, so view model data is refreshed each time; forceInit
        /// stays false here, while a JobUpdatedTime change later passes true.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            await Initialize();
            SetButtonVisibility();
        }

        /// <summary>
        /// Click handlers are attached here and removed in OnStop, so each start/stop cycle adds
        /// and removes exactly one subscription per button.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            _buttonResumeJob.Click += ButtonResumeJob_Click;
            _buttonStartJob.Click += ButtonStartJob_Click;
            _buttonCancelDownload.Click += ButtonCancelDownload_Click;
            _buttonStartDownload.Click += ButtonStartDownload_Click;
            _buttonStartDownloadReport.Click += ButtonStartDownloadReport_Click;
            _buttonCancelDownloadReport.Click += ButtonCancelDownloadReport_Click;
            _buttonAbandonJob.Click += ButtonAbandonJob_Click;
        }

        protected override void OnStop()
        {
            base.OnStop();

            // Leaving the screen stops any running version download and processing of a downloaded
            // file, before the handlers are detached.
            ViewModel.CancelVersionDownload();
            ViewModel.CancelDownloadedFileProcessing();

            _buttonResumeJob.Click -= ButtonResumeJob_Click;
            _buttonStartJob.Click -= ButtonStartJob_Click;
            _buttonCancelDownload.Click -= ButtonCancelDownload_Click;
            _buttonStartDownload.Click -= ButtonStartDownload_Click;
            _buttonStartDownloadReport.Click -= ButtonStartDownloadReport_Click;
            _buttonCancelDownloadReport.Click -= ButtonCancelDownloadReport_Click;
            _buttonAbandonJob.Click -= ButtonAbandonJob_Click;
        }

        /// <summary>
        /// Routes the permission result back to the action that asked for it: start codes create a
        /// job instance, resume codes resume the existing one, and other codes go to the base
        /// class.
        /// </summary>
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == FineLocationPermissionStartJobRequestCode || 
                requestCode == CoarseLocationPermissionStartJobRequestCode)
            {
                await CreateJobInstanceAsync();
            }
            else if (requestCode == FineLocationPermissionResumeJobRequestCode ||
                     requestCode == CoarseLocationPermissionResumeJobRequestCode)
            {
                ViewModel.ResumeJobInstance();
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        #region Navigation

        /// <summary>
        /// Maps the requested view model type to an activity; a type not listed here does nothing.
        /// </summary>
        public void Navigate<T>(object navigationObject = null) where T : BaseViewModel
        {
            if (typeof(T) == typeof(InJobViewModel))
            {
                // The navigation object must be a boxed Guid; the unboxing cast throws on null or
                // any other type.
                var jobInstanceId = (Guid)navigationObject;
                var intent = InJobActivityNavigation.CreateNavigationIntent(this, jobInstanceId);
                StartActivity(intent);
                // Finish removes this screen from the back stack, so Back from the running job
                // does not return here.
                Finish();
            }
            else if (typeof(T) == typeof(TransferJobViewModel))
            {
                // Expects a Tuple<Guid, IList<User>>; with any other object the as-cast yields
                // null and reading Item1 throws.
                var parameters = navigationObject as Tuple<Guid, IList<User>>;
                var jobInstanceId = parameters.Item1;
                var users = parameters.Item2;
                var intent = TransferJobActivityNavigation.CreateNavigationIntent(this, jobInstanceId, users);
                // Started for a result so OnActivityResult can close this screen after a completed
                // transfer.
                StartActivityForResult(intent, TransferJobRequestCode);
            }
            else if (typeof(T) == typeof(JobDetailsViewModel))
            {
                // Reopens this same screen for another job, passing this screen's analytics name
                // as the source, then finishes the current instance.
                var intent =
                    JobDetailsActivityNavigation.CreateNavigationIntent(ViewModel.AnalyticsScreenName, this, 
                        navigationObject as JobDetailsNavigation);
                StartActivity(intent);
                Finish();
            }
        }
        
        #endregion

        public void ShowAlert(int id)
        {
            // Alerts requested while the activity is closing are dropped, since a dialog cannot be
            // shown on a finishing activity.
            if(IsFinishing)
            {
                return;
            }

            // Switched to the UI thread because dialogs can only be shown from it; an id with no
            // case below shows nothing.
            RunOnUiThread(() => {
                switch (id)
                {
                    case (int)AlertType.UnableToStartJobInstance:
                        // GetAlert takes title, message, then positive, neutral and negative
                        // button texts, then the positive, neutral and negative callbacks, as the
                        // named call further down spells out; here only an Ok button without a
                        // callback is passed.
                        Dialog dialog = AlertFactory.GetAlert(this,
                            GenericStrings.Error,
                            JobDetails.UnableToStartJobInstanceErrorMessage, 
                            GenericStrings.Ok, 
                            null,
                            null, 
                            null, 
                            null);
                        dialog.Show();
                        break;
                    // The dialog variable declared in the first case is shared by every case of
                    // this switch, so the later cases assign it without redeclaring it.
                    case (int)AlertType.UnableToDownloadJobInstance:
                        dialog = AlertFactory.GetAlert(this,
                            GenericStrings.Error,
                            JobDetails.DownloadJobFailedAlertMessage,
                            GenericStrings.Ok,
                            null,
                            null,
                            null,
                            null);
                        dialog.Show();
                        break;
                    case (int)AlertType.UnableToStartJobVersionOutOfDate:
                        // Update is the positive button and Cancel the negative; Update runs a job
                        // sync through UpdateJobsAsync.
                        dialog = AlertFactory.GetAlert(this,
                            JobDetails.UnableToStartJobTitle, 
                            JobDetails.UnableToStartJobMessage,
                            JobDetails.Update,
                            null,
                            GenericStrings.Cancel, 
                            async () => {
                                await UpdateJobsAsync();
                            }, 
                            null);
                        dialog.Show();
                        break;
                    case (int)AlertType.UnableToStartJobVersionNotAvailable:
                        dialog = AlertFactory.GetAlert(this, 
                            JobDetails.UnableToStartJobTitle, 
                            JobDetails.JobVersionNotAvailableMessage, 
                            GenericStrings.Ok,
                            null,
                            null, 
                            null, 
                            null);
                        dialog.Show();
                        break;
                    case (int)AlertType.UnableToStartJobWorkflowNotAvailable:
                        // The Ok callback finishes the activity, since without a workflow nothing
                        // on this screen can be started.
                        dialog = AlertFactory.GetAlert(this, 
                            JobDetails.UnableToStartJobTitle, 
                            JobDetails.WorkflowNotAvailableMessage,
                            GenericStrings.Ok,
                            null,
                            null,
                            () => {
                                Finish();
                            }, 
                            null);
                        dialog.Show();
                        break;
                    case (int)AlertType.UnableToStartJobSyncing:
                        // Only a negative Cancel button is given; no positive or neutral text is
                        // passed.
                        dialog = AlertFactory.GetAlert(this, 
                            JobDetails.StillSyncingJobTitle, 
                            JobDetails.StillSyncingJobDescription, 
                            null,
                            null,
                            GenericStrings.Cancel, 
                            null, 
                            null);
                        dialog.Show();
                        break;
                    case (int)AlertType.UnableToDownloadReportJobSyncing:
                        dialog = AlertFactory.GetAlert(this,
                            GenericStrings.DownloadReportStillSyncingJobTitle,
                            GenericStrings.DownloadReportStillSyncingJobDescription,
                            GenericStrings.Ok,
                            null,
                            null,
                            null,
                            null);
                        dialog.Show();
                        break;
                    case (int)AlertType.UnableToTransferJob:
                        // Retry calls TransferJobAsync again to fetch the user list; Cancel is the
                        // negative button.
                        dialog = AlertFactory.GetAlert(this,
                            JobDetails.UnableToRetrieveUserListTitle,
                            JobDetails.UnableToRetrieveUserListDescription,
                            GenericStrings.Retry,
                            null,
                            GenericStrings.Cancel,
                            async () => {
                                await ViewModel.TransferJobAsync();
                            },
                            null);
                        dialog.Show();
                        break;
                    case (int) AlertType.JobStartIsSyncing:
                        dialog = AlertFactory.GetAlert(this,
                            GenericStrings.Error,
                            GenericStrings.DataSyncInProgress,
                            GenericStrings.Ok,
                            null,
                            null,
                            null,
                            null);
                        dialog.Show();
                        break;
                    case (int) AlertType.ReportNotDownloaded:
                        // TryAgain and Cancel are passed as positive and neutral texts with no
                        // callbacks for either.
                        dialog = AlertFactory.GetAlert(this,
                            GenericStrings.ReportNotDownloaded,
                            GenericStrings.ReportNotDownloadedMessage,
                            GenericStrings.TryAgain,
                            GenericStrings.Cancel,
                            null,
                            null,
                            null);
                        dialog.Show();
                        break;
                    case (int) AlertType.ReportDownloadFailed:
                        // TryAgain reruns the report download; Cancel is passed as the neutral
                        // button.
                        dialog = AlertFactory.GetAlert(this,
                            title: GenericStrings.DownloadFailedAlertTitle,
                            message: GenericStrings.DownloadFailedAlertText,
                            positiveButtonText: GenericStrings.TryAgain,
                            neutralButtonText: GenericStrings.Cancel,
                            negativeButtonText: null,
                            onPositive: async () =>  await ViewModel.StartDownloadReportAsync(),
                            onNeutral: null,
                            onNegative: null);
                        dialog.Show();
                        break;
                    case (int) AlertType.ReportDownloadFailedOnDemoAccount:
                        dialog = AlertFactory.GetAlert(this,
                            GenericStrings.Error,
                            GenericStrings.ReportsNotAvailableOnDemoAccount,
                            GenericStrings.Ok,
                            null,
                            null,
                            null,
                            null);
                        dialog.Show();
                        break;
                    case (int) AlertType.JobNameAlert:
                        // This case and the next build their own dialogs instead of using
                        // AlertFactory.
                        ShowJobNameDialog();
                        break;
                    case (int) AlertType.AbandonReasonAlert:
                        ShowAbandonDialog();
                        break;
                    case (int) AlertType.AbandonJobAlert:
                        // Confirmation without a reason text: Ok calls AbandonJob with its null
                        // default, Cancel sits in the neutral slot.
                        dialog = AlertFactory.GetAlert(this,
                            JobDetails.AbandonJobAlertTitle,
                            JobDetails.AbandonJobConfirmMessage,
                            GenericStrings.Ok,
                            GenericStrings.Cancel,
                            null,
                            async () =>
                            {
                                await AbandonJob();
                            }
                            ,
                            null);
                        dialog.Show();
                        break;
                    case (int) AlertType.DownloadSizeAlert:
                        // Ok calls StartDownloadAsync directly, while the download button goes
                        // through StartDownloadWithSizeCheckAsync.
                        dialog = AlertFactory.GetAlert(this,
                            JobDetails.LargeWorkflowAlertTitle,
                            JobDetails.LargeWorkflowAlertMessage,
                            GenericStrings.Ok,
                            GenericStrings.Cancel,
                            null,
                            async () => {
                                await ViewModel.StartDownloadAsync();
                            },
                            null);
                        dialog.Show();
                        break;
                    case (int)AlertType.NoFileHandler:
                        dialog = AlertFactory.GetAlert(this,
                            GenericStrings.UnableToOpenFile,
                            GenericStrings.NoAssociatedAppInstalled,
                            GenericStrings.Ok,
                            null,
                            null,
                            null,
                            null);
                        dialog.Show();
                        break;
                }
            });
        }

        #region OptionsMenu

        /// <summary>
        /// The menu items are captured here for later visibility and enabled updates, and their
        /// titles come from the view model rather than the menu resource.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.job_details_menu, menu);

            _menuAbandonJob = menu.FindItem(Resource.Id.menuItemAbandonJob);
            _menuRestartJob = menu.FindItem(Resource.Id.menuItemRestartJob);
            _menuTransferJob = menu.FindItem(Resource.Id.menuItemTransferJob);

            _menuAbandonJob.SetTitle(ViewModel.AbandonJobButtonText);
            _menuRestartJob.SetTitle(ViewModel.RestartJobButtonText);
            _menuTransferJob.SetTitle(ViewModel.TransferJobButtonText);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId) 
            {
                // The toolbar's Home arrow closes the screen.
                case Android.Resource.Id.Home:
                     Finish();
                    break;
                case Resource.Id.menuItemAbandonJob:
                    ViewModel.AbandonJobInstance();
                    break;
                case Resource.Id.menuItemRestartJob:
                    ViewModel.HandleRestartJob();
                    break;
                case Resource.Id.menuItemTransferJob:
                    // The returned task is not awaited, so the menu handler returns before the
                    // transfer call finishes.
                    ViewModel.TransferJobAsync();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        #endregion

        /// <summary>
        /// Closes this screen once the transfer screen reports Result.Ok; any other request code or
        /// result is ignored, and the base method is not called.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == TransferJobRequestCode &&
                resultCode == Result.Ok)
            {
                Finish();
            }
        }

        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes that arrive while the activity is finishing are ignored, so no view is
            // touched during teardown.
            if (IsFinishing)
            {
                return;
            }

            // The view model may raise changes from any thread, so all view updates are marshalled
            // to the UI thread.
            RunOnUiThread(async () =>
            {
                if (e.PropertyName == nameof(ViewModel.IsBusy))
                {
                    // While busy, the listed buttons and the three menu items are disabled, and
                    // the progress overlay replaces the bottom navigation.
                    _buttonStartJob.Enabled = !ViewModel.IsBusy;
                    _buttonStartDownload.Enabled = !ViewModel.IsBusy;
                    _buttonCancelDownload.Enabled = !ViewModel.IsBusy;
                    _buttonResumeJob.Enabled = !ViewModel.IsBusy;
                    _buttonStartDownloadReport.Enabled = !ViewModel.IsBusy;
                    _buttonCancelDownloadReport.Enabled = !ViewModel.IsBusy;
                    _layoutProgress.Visibility = ViewModel.IsBusy ? ViewStates.Visible : ViewStates.Gone;
                    _layoutBottomNavigation.Visibility = ViewModel.IsBusy ? ViewStates.Gone : ViewStates.Visible;
                    _menuAbandonJob?.SetEnabled(!ViewModel.IsBusy);
                    _menuTransferJob?.SetEnabled(!ViewModel.IsBusy);
                    _menuRestartJob?.SetEnabled(!ViewModel.IsBusy);

                    if (ViewModel.IsBusy)
                    {
                        // The indicator animation is only started here; when busy ends the whole
                        // progress layout becomes Gone instead.
                        _imageProgressIndicator.StartAnimation(_animationSyncingIcon);
                    }
                }
                else if (e.PropertyName == nameof(ViewModel.HasPendingSyncTasks) ||
                         e.PropertyName == nameof(ViewModel.IsSyncing))
                {
                    UpdateSyncStatus();
                }
                else if (e.PropertyName == nameof(ViewModel.JobUpdatedTime))
                {
                    // A job update forces a full re-initialisation, which also re-renders text,
                    // buttons, icon and sync state.
                    await Initialize(forceInit: true);
                }
                else if (e.PropertyName != nameof(ViewModel.FileDownloadProgress))
                {
                    SetButtonVisibility();
                }

                // For every property except IsBusy, including FileDownloadProgress, the status
                // icon and all text are refreshed after the branch above.
                if (e.PropertyName != nameof(ViewModel.IsBusy))
                {
                    SetStatusIcon();
                    SetText();
                }
            });
        }

        /// <summary>
        /// The Ok button creates a new job instance named by the user; Cancel has an empty handler
        /// and only closes the dialog.
        /// </summary>
        private void ShowJobNameDialog()
        {
            Android.App.AlertDialog alert;
            
            using (var builder = new AlertDialog.Builder(this))
            {
                builder.SetTitle(JobDetails.NewJobName);
                var view = LayoutInflater.Inflate(Resource.Layout.alert_edit_dialog_job_name, null);
                var inputTextNewJobName = view.FindViewById<EditText>(Resource.Id.editTextJobName);
                // Prefilled with the navigation title, with the job model name as the hint shown
                // when the field is emptied.
                inputTextNewJobName.Text = _jobDetailsNavigation.Title;
                // Caps the typed name at 255 characters.
                inputTextNewJobName.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(255) });
                inputTextNewJobName.Hint = ViewModel.JobModel.Name;
                builder.SetView(view);
                builder.SetOnItemSelectedListener(null);

                builder.SetPositiveButton(GenericStrings.Ok, async (sender, e) =>
                {
                    // Metadata is copied into a new dictionary, so the view model gets its own
                    // instance; the copy constructor throws if Metadata is null.
                    await ViewModel.CreateNewJobInstanceAsync(inputTextNewJobName.Text, new Dictionary<string, string>(_jobDetailsNavigation.Metadata));
                });

                builder.SetNegativeButton(GenericStrings.Cancel, (sender, e) => { });
                // The dialog is created inside the using block and shown after the builder has
                // been disposed.
                alert = builder.Create();
            }
            
            alert.Show();
        }

        private async Task Initialize(bool forceInit = false)
        {
            // The view model must finish loading before anything is rendered, since every step
            // below reads its properties.
            await ViewModel.Initialize(_jobDetailsNavigation, forceInit);

            SetText();
            SetButtonVisibility();
            SetStatusIcon();
            SetWorkflowNotAvailableVisibility();
            // Runs after SetWorkflowNotAvailableVisibility, and both set the sync status layout's
            // visibility, so ShowSyncStatus decides the final state.
            UpdateSyncStatus();
        }

        private void SetText()
        {
            _labelStatus.Text = ViewModel.GetStatusText();

            _labelTitle.Text = ViewModel.TitleDisplayText;
            _labelVersionValue.Text = ViewModel.VersionText;
            _labelCommentsValue.Text = ViewModel.CommentsText;
            _labelDescriptionValue.Text = ViewModel.DescriptionText;
            
            _labelVersionTitle.Text = JobDetails.VersionLabel;
            _labelOverdueText.Text = JobDetails.OverdueText;
            _labelCommentsTitle.Text = JobDetails.CommentsLabel;
            _labelDescriptionTitle.Text = JobDetails.DescriptionLabel;
            _labelWorkflowNotAvailable.Text = JobDetails.CannotFindWorkflow;

            // These conditional blocks only write text when their flag is set; otherwise the label
            // keeps its old text and SetTextVisibility hides it.
            if (ViewModel.ShowScheduledDescription)
            {
                _labelScheduledJobDescriptionTitle.Text = ViewModel.ScheduledJobDescriptionTitleText;
                _labelScheduledJobDescriptionValue.Text = ViewModel.ScheduledJobDescription;
            }

            if (ViewModel.ShowAuthorText)
            {
                _labelAuthorTitle.Text = JobDetails.AuthorLabel;
                _labelAuthorValue.Text = ViewModel.AuthorText;
            }

            if (ViewModel.ShowFileSizeText)
            {
                _labelSizeTitle.Text = JobDetails.SizeLabel;
                _labelSizeValue.Text = ViewModel.FileSizeText;
            }

            if (ViewModel.ShowTemplateText)
            {
                _labelTemplateTitle.Text = JobDetails.TemplateLabel;
                _labelTemplateValue.Text = ViewModel.TemplateText;
            }

            if (ViewModel.ShowScheduledText)
            {
                _labelScheduledTitle.Text = JobDetails.ScheduledLabel;
                _labelScheduledValue.Text = ViewModel.ScheduledText;
            }

            // The scheduled and assigned rows share one pair of labels; when both flags are true,
            // the assigned text set here replaces the scheduled text.
            if (ViewModel.ShowAssignedText)
            {
                _labelScheduledTitle.Text = JobDetails.AssignedLabel;
                _labelScheduledValue.Text = ViewModel.ScheduledAssignedText;
            }

            SetTextVisibility();
        }

        /// <summary>
        /// Runs once from OnCreate; the abandon button shares its text with the abandon menu item.
        /// </summary>
        private void SetButtonText()
        {
            _buttonStartJob.Text = JobDetails.StartJobButtonText;
            _buttonResumeJob.Text = JobDetails.ResumeJobButtonText;
            _buttonStartDownloadReport.Text = JobDetails.ViewReportButtonText;
            _buttonCancelDownloadReport.Text = GenericStrings.Cancel;
            _buttonCancelDownload.Text = JobDetails.CancelDownload;
            _buttonStartDownload.Text = JobDetails.DownloadJob;
            _buttonAbandonJob.Text = ViewModel.AbandonJobButtonText;
        }

        private void SetTextVisibility()
        {
            // The scheduled title and content show when either the scheduled or the assigned flag
            // is set, matching the shared labels in SetText.
            _labelScheduledTitle.Visibility = ViewModel.ShowScheduledText || ViewModel.ShowAssignedText ? ViewStates.Visible : ViewStates.Gone;
            _layoutScheduledContent.Visibility = ViewModel.ShowScheduledText || ViewModel.ShowAssignedText ? ViewStates.Visible : ViewStates.Gone;
            _labelOverdueText.Visibility = ViewModel.ShowOverdueFlag ? ViewStates.Visible : ViewStates.Gone;
            _labelTemplateTitle.Visibility = ViewModel.ShowTemplateText ? ViewStates.Visible : ViewStates.Gone;
            _labelTemplateValue.Visibility = ViewModel.ShowTemplateText ? ViewStates.Visible : ViewStates.Gone;
            _labelAuthorTitle.Visibility = ViewModel.ShowAuthorText ? ViewStates.Visible : ViewStates.Gone;
            _labelAuthorValue.Visibility = ViewModel.ShowAuthorText ? ViewStates.Visible : ViewStates.Gone;
            _labelSizeTitle.Visibility = ViewModel.ShowFileSizeText ? ViewStates.Visible : ViewStates.Gone;
            _labelSizeValue.Visibility = ViewModel.ShowFileSizeText ? ViewStates.Visible : ViewStates.Gone;
            _labelCommentsTitle.Visibility = ViewModel.ShowComments ? ViewStates.Visible : ViewStates.Gone;
            _labelCommentsValue.Visibility = ViewModel.ShowComments ? ViewStates.Visible : ViewStates.Gone;
            _labelScheduledJobDescriptionTitle.Visibility = ViewModel.ShowScheduledDescription ? ViewStates.Visible : ViewStates.Gone;
            _labelScheduledJobDescriptionValue.Visibility = ViewModel.ShowScheduledDescription ? ViewStates.Visible : ViewStates.Gone;
            // The description row is always shown, even when DescriptionText is empty.
            _labelDescriptionTitle.Visibility = ViewStates.Visible;
            _labelDescriptionValue.Visibility = ViewStates.Visible;
        }

        private void SetWorkflowNotAvailableVisibility()
        {
            // Exactly one of the two layouts is visible; the sync row follows workflow
            // availability here but can be changed again by UpdateSyncStatus.
            _layoutWorkflowNotAvailable.Visibility =
                !ViewModel.WorkflowAvailable ? ViewStates.Visible : ViewStates.Gone;
            _layoutWorkflowIsAvailable.Visibility = ViewModel.WorkflowAvailable ? ViewStates.Visible : ViewStates.Gone;
            _layoutSyncStatus.Visibility = ViewModel.WorkflowAvailable ? ViewStates.Visible : ViewStates.Gone;
        }

        private async void ButtonStartJob_Click(object sender, EventArgs e)
        {
            await StartJob();
        }

        /// <summary>
        /// When the check returns false, resuming continues from OnRequestPermissionsResult with a
        /// resume request code, if a request was sent.
        /// </summary>
        private void ButtonResumeJob_Click(object sender, EventArgs e)
        {
            if (RequestLocationPermissionsIfNotGranted(isStartJob: false))
            {
                ViewModel.ResumeJobInstance();
            }
        }

        /// <summary>
        /// Same permission check as resume, but with the start request codes so the callback
        /// creates a new instance instead.
        /// </summary>
        private async Task StartJob()
        {
            if (RequestLocationPermissionsIfNotGranted(isStartJob: true))
            {
                await CreateJobInstanceAsync();
            }
        }

        /// <summary>
        /// Starts the job as Start Job does, also after the location permission prompt.
        /// </summary>
        private Task CreateJobInstanceAsync()
        {
            return ViewModel.CreateNewJobInstanceAsync(_jobDetailsNavigation.Title, new Dictionary<string, string>(_jobDetailsNavigation.Metadata));
        }

        /// <summary>
        /// Returns true when an earlier call already stored the LocationPermissionRequested flag or
        /// both permissions are granted, so the caller may act at once. Otherwise it returns false, and the job
        /// action continues from OnRequestPermissionsResult if a request was sent. The flag is
        /// stored on every path, so the system prompt is asked for at most once while the flag
        /// stays in storage.
        /// </summary>
        private bool RequestLocationPermissionsIfNotGranted(bool isStartJob)
        {
            // Example: first tap with neither permission granted means no flag, and fine is not
            // granted, so only fine is requested and false is returned; coarse is not asked in the
            // same call.
            var result = false;
            var locationPermissionRequested = _keyValueStorage.ContainsKey(LocationPermissionRequested);
            var fineLocationRequestCode = isStartJob
                ? FineLocationPermissionStartJobRequestCode
                : FineLocationPermissionResumeJobRequestCode;

            var coarseLocationRequestCode = isStartJob
                ? CoarseLocationPermissionStartJobRequestCode
                : CoarseLocationPermissionResumeJobRequestCode;

            // && binds tighter than ||, so this reads: flag present, or both fine and coarse
            // granted; once the flag is stored, later calls return true without checking
            // permissions.
            if (locationPermissionRequested || ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted && ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation) == Permission.Granted)
            {
                result = true;
            }
            else if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.AccessFineLocation }, fineLocationRequestCode);
            }
            else if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.AccessCoarseLocation }, coarseLocationRequestCode);
            }
            _keyValueStorage.SaveObject<bool>(LocationPermissionRequested, true, true);

            return result;
        }

        /// <summary>
        /// Cancels an ongoing workflow download through the view model.
        /// </summary>
        private async void ButtonCancelDownload_Click(object sender, EventArgs e)
        {
            await ViewModel.CancelDownloadAsync();
        }

        /// <summary>
        /// Goes through the size check, which can lead to the DownloadSizeAlert before the download
        /// begins.
        /// </summary>
        private async void ButtonStartDownload_Click(object sender, EventArgs e)
        {
            await ViewModel.StartDownloadWithSizeCheckAsync();
        }

        /// <summary>
        /// The same call is retried from the ReportDownloadFailed alert.
        /// </summary>
        private async void ButtonStartDownloadReport_Click(object sender, EventArgs e)
        {
            await ViewModel.StartDownloadReportAsync();
        }

        private void ButtonCancelDownloadReport_Click(object sender, EventArgs e)
        {
            ViewModel.CancelDownloadReport();
        }

        /// <summary>
        /// Same action as the abandon menu item, reached from the button shown when no workflow is
        /// available.
        /// </summary>
        private void ButtonAbandonJob_Click(object sender, EventArgs e)
        {
            ViewModel.AbandonJobInstance();
        }

        private void SetStatusIcon()
        {
            var drawable = 0;
            // A missing job instance counts as NotStarted, which, like any status without a case
            // below, leaves drawable at 0.
            var status = ViewModel.JobInstanceModel?.Status ?? JobInstanceStatus.NotStarted;

            switch (status)
            {
                case JobInstanceStatus.InProgress:
                    drawable = Resource.Drawable.ic_job_inprogress;
                    break;
                case JobInstanceStatus.Paused:
                    drawable = Resource.Drawable.ic_job_pauseinstance;
                    break;
                case JobInstanceStatus.Completed:
                    drawable = Resource.Drawable.ic_job_stop;
                    break;
                case JobInstanceStatus.Archived:
                    drawable = Resource.Drawable.ic_job_completed;
                    break;
            }

            // An unavailable job version replaces whatever icon the status chose.
            if (ViewModel.JobVersionStatus == JobVersionStatus.NotAvailable)
            {
                drawable = Resource.Drawable.ic_job_notavailable;
            }

            // 0 marks "no icon", since Android never assigns 0 as a resource id; the image is
            // hidden in that case.
            if (drawable != 0)
            {
                var imageDrawable = ResourcesCompat.GetDrawable(Resources, drawable, null);

                _imageJobStatus.SetImageDrawable(imageDrawable);
                _imageJobStatus.Visibility = ViewStates.Visible;
            }
            else
            {
                _imageJobStatus.Visibility = ViewStates.Gone;
            }
        }

        private void SetButtonVisibility()
        {
            _buttonStartJob.Visibility = ViewModel.ShowStartJobButton ? ViewStates.Visible : ViewStates.Gone;
            _buttonResumeJob.Visibility = ViewModel.ShowResumeJobButton ? ViewStates.Visible : ViewStates.Gone;
            _buttonStartDownloadReport.Visibility = ViewModel.ShowStartDownloadReport ? ViewStates.Visible : ViewStates.Gone;
            _buttonCancelDownloadReport.Visibility = ViewModel.ShowCancelDownloadReport ? ViewStates.Visible : ViewStates.Gone;
            _buttonCancelDownload.Visibility = ViewModel.ShowCancelDownloadButton ? ViewStates.Visible : ViewStates.Gone;
            _buttonStartDownload.Visibility = ViewModel.ShowStartDownloadButton ? ViewStates.Visible : ViewStates.Gone;
            // The button needs the workflow to be unavailable, while the abandon menu item below
            // needs it to be available, so the two abandon entry points are never shown together.
            _buttonAbandonJob.Visibility = !ViewModel.WorkflowAvailable && !ViewModel.ShowResumeJobButton && ViewModel.ShowAbandonJobButton ? ViewStates.Visible : ViewStates.Gone;
            _imageProcessing.Visibility = ViewModel.ShowProcessingImage ? ViewStates.Visible : ViewStates.Gone;

            _menuRestartJob?.SetVisible(ViewModel.WorkflowAvailable && ViewModel.ShowRestartJobButton);
            _menuAbandonJob?.SetVisible(ViewModel.WorkflowAvailable && ViewModel.ShowAbandonJobButton);
            _menuTransferJob?.SetVisible(ViewModel.WorkflowAvailable && ViewModel.ShowTransferJobButton);

            // The processing animation runs only while its image is visible and is cleared
            // otherwise, so no hidden view keeps animating.
            if (_imageProcessing.Visibility == ViewStates.Visible)
            {
                _imageProcessing.StartAnimation(_animationSyncingIcon);
            }
            else
            {
                _imageProcessing.ClearAnimation();
            }
        }

        private void UpdateSyncStatus()
        {
            _labelSyncStatus.Text = ViewModel.SyncStatusText;
            _layoutSyncStatus.Visibility = ViewModel.ShowSyncStatus ? ViewStates.Visible : ViewStates.Gone;
            _imageViewSyncStatusIcon.Visibility = ViewModel.ShowSyncIcon ? ViewStates.Visible : ViewStates.Gone;
            _imageViewSyncPendingIcon.Visibility = ViewModel.ShowSyncPendingIcon ? ViewStates.Visible : ViewStates.Gone;

            // The sync icon spins only while visible and has its animation cleared when hidden.
            if (_imageViewSyncStatusIcon.Visibility == ViewStates.Visible)
            {
                _imageViewSyncStatusIcon.StartAnimation(_animationSyncingIcon);
            }
            else
            {
                _imageViewSyncStatusIcon.ClearAnimation();
            }
        }

        /// <summary>
        /// Used by the Update button of the out-of-date version alert.
        /// </summary>
        private async Task UpdateJobsAsync()
        {
            await ViewModel.SyncJobsAsync();
        }

        private void ShowAbandonDialog()
        {
            // While a dialog is already open, repeated AbandonReasonAlert requests do nothing.
            if (_alertAbandonReason == null)
            {
                using (var builder = new AlertDialog.Builder(this))
                {
                    builder.SetTitle(JobDetails.AbandonJobAlertTitle);
                    builder.SetMessage(JobDetails.AbandonJobAlertMessage);
                    // Not cancellable, so Back or an outside tap cannot close it; only the two
                    // buttons, through DismissDialog, clear the dialog field.
                    builder.SetCancelable(false);
                    var view = LayoutInflater.Inflate(Resource.Layout.alert_edit_dialog, null);
                    _editTextAbandonReason = view.FindViewById<EditText>(Resource.Id.editText);
                    _editTextAbandonReason.Hint = JobDetails.AbandonJobAlertHint;
                    _editTextAbandonReason.TextChanged += EditTextAbandonReason_TextChanged;
                    builder.SetView(view);
                    builder.SetOnItemSelectedListener(null);
                    // Empty handlers just make the builder create the buttons; the real behaviour
                    // is attached to the buttons after Show.
                    builder.SetPositiveButton(GenericStrings.Confirm, (sender, args) => { });
                    builder.SetNegativeButton(GenericStrings.Cancel, (sender, e) => { });
                    _alertAbandonReason = builder.Create();
                }

                _alertAbandonReason.Show();

                // AlertDialog only creates its buttons when shown, so GetButton has to follow
                // Show.
                _buttonDialogPositive = _alertAbandonReason.GetButton((int)Android.Content.DialogButtonType.Positive);
                _buttonDialogNegative = _alertAbandonReason.GetButton((int)Android.Content.DialogButtonType.Negative);

                // Attaching Click to the buttons replaces the dialog's own click listener, so the
                // dialog no longer closes by itself and DismissDialog closes it explicitly.
                _buttonDialogPositive.Click += ButtonDialogPositive_Click;
                _buttonDialogNegative.Click += ButtonDialogNegative_Click;

                // Confirm starts disabled until the view model accepts the typed reason.
                _buttonDialogPositive.Enabled = false;
            }
        }

        private void EditTextAbandonReason_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Validity is rechecked on every text change, so Confirm can turn off again when the
            // reason becomes invalid.
            var isValid = ViewModel.IsAbandonReasonValid(_editTextAbandonReason.Text);
            _buttonDialogPositive.Enabled = isValid;
        }

        private async void ButtonDialogPositive_Click(object sender, EventArgs e)
        {
            // DismissDialog leaves _editTextAbandonReason set, so its text can still be read after
            // the dialog has closed.
            DismissDialog();
            await AbandonJob(_editTextAbandonReason.Text);
        }

        /// <summary>
        /// Closes the screen only when the view model reports the abandon went through; the reason
        /// is null when this is called from the plain confirmation alert.
        /// </summary>
        private async Task AbandonJob(string abandonReason = null)
        {
            if (await ViewModel.ConfirmAbandonJobInstanceAsync(abandonReason))
            {
                Finish();
            }
        }

        private void ButtonDialogNegative_Click(object sender, EventArgs e)
        {
            DismissDialog();
        }

        /// <summary>
        /// Must only run while the abandon dialog is open, because it uses all three dialog fields;
        /// it removes the handlers that ShowAbandonDialog attached and nulls the dialog so it can
        /// be built again.
        /// </summary>
        private void DismissDialog()
        {
            _buttonDialogPositive.Click -= ButtonDialogPositive_Click;
            _buttonDialogNegative.Click -= ButtonDialogNegative_Click;
            _editTextAbandonReason.TextChanged -= EditTextAbandonReason_TextChanged;
            _alertAbandonReason.Dismiss();
            _alertAbandonReason = null;
        }
    }
}
