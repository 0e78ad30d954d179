/*
 * Hosts a running job. OnCreate binds the views, registers the activity as the view model's host,
 * and awaits initialization with the job instance id taken from the launching intent. After that,
 * the view model drives the screen through property changes: a new CurrentStepViewModel rebuilds
 * the step fragments in ShowCurrentStep, while IsBusy changes and the step counter callback
 * refresh the navigation bar through UpdateNavigation. Both paths are always posted to the UI
 * thread. Button handlers are attached in OnStart and removed in OnStop, and they only forward to
 * the view model. The view model calls back through the implemented interfaces for navigation,
 * alerts, scrolling and attachment taps.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Autofac;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using Cyriro.Mobile.Presentation.Droid.Controls;
using Presentation.Droid.Alerts;
using WorkfloPlus.Core;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.InJob;
using WorkfloPlus.Core.LocalizationStrings.JobDetails;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Core.ViewUtilities;
using WorkfloPlus.Droid.Activities.Navigation;
using WorkfloPlus.Droid.Fragments.ProcedureSteps;
using ControlsId = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Id;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace WorkfloPlus.Droid.Activities
{
    /// <summary>
    /// Runs a job step by step: the current step's fragment (a form's children go into its form
    /// layout), next and previous, loop iterations, the step's notes and attachments, and step
    /// warnings. Leaving pauses the job.
    /// </summary>
    [Activity(Theme = "@style/AppTheme", WindowSoftInputMode = SoftInput.AdjustResize)]
    public class InJobActivity : BaseActivity<InJobViewModel>, INavigator, IAlert, IStepWarningAlert, IHostCapability,
        IAssetAlert, IAssetClicked, IStepCounter
    {
        /// <summary>
        /// Request code for the notes screen. OnActivityResult takes notes back only from a result
        /// with this code, an Ok result code and non-null data.
        /// </summary>
        private const int NotesRequestCode = 1890;

        private IStepViewFactory<Fragment> _stepViewFactory;
        private Toolbar _toolbar;
        private LockableScrollView _scrollView;
        private TextView _labelStepNumber;
        private LinearLayout _layoutLoop;
        private Button _buttonPrevious;
        private Button _buttonNext;
        private Button _buttonNotes;
        private Button _buttonAttachments;
        private Button _buttonNextLoop;
        private Button _buttonDeleteLoop;
        /// <summary>
        /// The step whose fragments are on screen. ShowCurrentStep compares against it by
        /// reference, so a repeated notification for the same step does not rebuild the fragments.
        /// </summary>
        private BaseStepViewModel _shownStep;

        /// <summary>
        /// The step fragment (or form child) that last showed its view.
        /// </summary>
        public IInJobChild CurrentChild { get; set; }

        /// <summary>
        /// Step fragments read this through their host to choose loop colours (see SetColors in the
        /// date and time step). It forwards the view model's flag.
        /// </summary>
        public bool IsLoopStep => ViewModel.IsLoopStep;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_in_job);

            // Phones are held in portrait; tablets keep the system's orientation.
            if (!this.IsTablet())
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }

            _stepViewFactory = App.Container.Resolve<IStepViewFactory<Fragment>>();
            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbarInJob);
            _scrollView = FindViewById<LockableScrollView>(Resource.Id.scrollInJob);
            _labelStepNumber = FindViewById<TextView>(Resource.Id.labelInJobStepNumber);
            _layoutLoop = FindViewById<LinearLayout>(Resource.Id.layoutInJobLoop);
            _buttonPrevious = FindViewById<Button>(Resource.Id.buttonInJobPrevious);
            _buttonNext = FindViewById<Button>(Resource.Id.buttonInJobNext);
            _buttonNotes = FindViewById<Button>(Resource.Id.buttonInJobNotes);
            _buttonAttachments = FindViewById<Button>(Resource.Id.buttonInJobAttachments);
            _buttonNextLoop = FindViewById<Button>(Resource.Id.buttonInJobNextLoop);
            _buttonDeleteLoop = FindViewById<Button>(Resource.Id.buttonInJobDeleteLoop);

            _buttonPrevious.Text = InJob.Previous;
            _buttonNext.Text = InJob.Next;
            _buttonNotes.Text = InJob.Notes;
            _buttonAttachments.Text = InJob.Attachments;
            _buttonNextLoop.Text = InJob.AddLoop;
            _buttonDeleteLoop.Text = InJob.DeleteLoop;
            // The title starts empty and is set only once Initialize below reports success.
            SetupToolbar(_toolbar, true, true, string.Empty);
            // This runs before any step exists, so the step label is empty and Next, Notes and the
            // loop buttons start disabled.
            UpdateNavigation();

            // The host is registered before Initialize is awaited, so alerts and navigation raised
            // while loading reach this activity.
            ViewModel.RegisterHostCapability(this);
            ViewModel.TrackViewStartEvent();
            // When Initialize returns false, the title stays empty.
            if (await ViewModel.Initialize(InJobActivityNavigation.ExtractJobInstanceIdFromNavigationIntent(Intent)))
            {
                SupportActionBar.Title = ViewModel.JobInstanceName;
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Handlers are attached on each start and removed on each stop. Each start therefore
            // adds them exactly once, and taps reach the view model only between OnStart and
            // OnStop.
            _buttonPrevious.Click += ButtonPrevious_Click;
            _buttonNext.Click += ButtonNext_Click;
            _buttonNotes.Click += ButtonNotes_Click;
            _buttonAttachments.Click += ButtonAttachments_Click;
            _buttonNextLoop.Click += ButtonNextLoop_Click;
            _buttonDeleteLoop.Click += ButtonDeleteLoop_Click;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _buttonPrevious.Click -= ButtonPrevious_Click;
            _buttonNext.Click -= ButtonNext_Click;
            _buttonNotes.Click -= ButtonNotes_Click;
            _buttonAttachments.Click -= ButtonAttachments_Click;
            _buttonNextLoop.Click -= ButtonNextLoop_Click;
            _buttonDeleteLoop.Click -= ButtonDeleteLoop_Click;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow goes through OnBackPressed, so it pauses the job just as the
            // back key does.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Saves the open step, pauses the job and returns to the dashboard.
        /// </summary>
        public override async void OnBackPressed()
        {
            // The pause is awaited first, so the dashboard is started only after PauseAsync
            // completes. The base back handling is not called; the activity finishes itself.
            await ViewModel.PauseAsync();
            var intent = new Intent(this, typeof(LandingActivity));
            // ClearTop with SingleTop brings an existing dashboard to the front and removes the
            // activities above it, rather than stacking a new dashboard.
            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            StartActivity(intent);
            Finish();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A cancelled notes screen, or one that returned no data, leaves the step's notes
            // unchanged.
            if (requestCode == NotesRequestCode && resultCode == Result.Ok && data != null)
            {
                ViewModel.UpdateNotes(StepNotesNavigation.ExtractNotesFromNavigationIntent(data));
            }
        }

        public void Navigate<T>(object navigationObject = null) where T : BaseViewModel
        {
            // Only the job complete screen is reached from here; other target types are ignored.
            // navigationObject must be a boxed Guid, because the unboxing cast throws on null or
            // on any other type.
            if (typeof(T) == typeof(JobCompleteViewModel))
            {
                StartActivity(JobCompleteActivityNavigation.CreateNavigationIntent(this, (Guid)navigationObject));
                Finish();
            }
        }

        public void ShowAlert(int id)
        {
            // Alerts that arrive once the activity has begun finishing are dropped.
            if (IsFinishing)
                return;

            switch (id)
            {
                case InJobViewModel.UnableToStartJobAlertId:
                    // Nothing can be done here without a step, so OK leaves the screen.
                    ShowMessage(JobDetails.UnableToStartJobTitle, JobDetails.UnableToStartJobInstanceErrorMessage, Finish);
                    break;
                case InJobViewModel.InvalidInputAlertId:
                    // The view model's ValidationErrors text is shown as the message body.
                    ShowMessage(GenericStrings.InvalidInput, ViewModel.ValidationErrors);
                    break;
                case InJobViewModel.UnableToCompleteJobAlertId:
                    ShowMessage(InJob.UnableToCompleteJobTitle, InJob.UnableToCompleteJobMessage);
                    break;
            }
        }

        public void ShowStepWarningAlert(string warningText)
        {
            // Like ShowAlert, this shows nothing once the activity is finishing.
            if (!IsFinishing)
                ShowMessage(GenericStrings.Warning, warningText);
        }

        public void NoActivityFoundAlert() => ShowMessage(GenericStrings.Error, GenericStrings.NoAssociatedAppInstalled);

        public void InvalidUrlAlert() => ShowMessage(GenericStrings.Error, InJob.InvalidUrl);

        public void NoAssetFoundAlert() => ShowMessage(InJob.ErrorFindingItemTitle, InJob.ErrorFindingItemMessage);

        /// <summary>
        /// An attachment opens in another app, so a download of user data is stopped first.
        /// </summary>
        public void AssetClicked() => ViewModel.CancelInboundDataSync();

        /// <summary>
        /// Forwards to the view model in the same way AssetClicked does.
        /// </summary>
        public void CancelInboundDataSync() => ViewModel.CancelInboundDataSync();

        /// <summary>
        /// UpdateNavigation touches views, so the refresh is posted to the UI thread.
        /// </summary>
        public void UpdateStepCounter() => RunOnUiThread(UpdateNavigation);

        /// <summary>
        /// The offset is truncated to whole pixels, and the horizontal position is always 0.
        /// </summary>
        public void ScrollTo(float y) => _scrollView.ScrollTo(0, (int)y);

        /// <summary>
        /// Off while a signature is drawn, so the stroke is not taken for a scroll.
        /// </summary>
        public void ToggleScrolling(bool enabled) => _scrollView.ToggleScrolling(enabled);

        /// <summary>
        /// Only the current step and the busy flag are watched. Both handlers touch views, so each
        /// is posted to the UI thread.
        /// </summary>
        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(InJobViewModel.CurrentStepViewModel):
                    RunOnUiThread(ShowCurrentStep);
                    break;
                case nameof(InJobViewModel.IsBusy):
                    RunOnUiThread(UpdateNavigation);
                    break;
            }
        }

        /// <summary>
        /// Replaces the shown fragments with the current step's; a form's children are added to its
        /// form layout in the same transaction, after the form has made its view.
        /// </summary>
        private void ShowCurrentStep()
        {
            var step = ViewModel.CurrentStepViewModel;
            // Nothing happens while finishing, before the first step exists, or when the
            // notification repeats the step already shown.
            if (IsFinishing || step == null || step == _shownStep)
                return;

            _shownStep = step;
            // Cleared so that a child of the previous step is not reached after its fragment is
            // removed. The new step's fragments set it again when they show their views.
            CurrentChild = null;
            var transaction = SupportFragmentManager.BeginTransaction();
            // Every fragment the manager holds is removed, so the children of a previous form go
            // as well.
            foreach (var fragment in SupportFragmentManager.Fragments)
            {
                transaction.Remove(fragment);
            }

            // Order matters here: the step's fragment is added before any children, because their
            // container, layout_form, belongs to the form's layout.
            transaction.Add(Resource.Id.frameInJobStep, _stepViewFactory.CreateStepView(step, this));
            if (step is FormStepViewModel form)
            {
                foreach (var child in form.ChildStepViewModels)
                {
                    // Children are added in the order of ChildStepViewModels, which is the order
                    // they appear in the form.
                    transaction.Add(ControlsId.layout_form, _stepViewFactory.CreateStepView(child, this));
                }
            }

            // CommitNow applies the transaction synchronously, so the scroll reset and navigation
            // refresh below already see the new step's views.
            transaction.CommitNow();
            // Each new step is shown from its top.
            _scrollView.ScrollTo(0, 0);
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            var step = ViewModel.CurrentStepViewModel;
            // Step controls need a loaded step and no operation in progress. For example, while
            // GoToNextStepAsync runs with IsBusy true, Next, Previous, Notes and both loop buttons
            // are disabled, so a second tap cannot start another move.
            var ready = step != null && !ViewModel.IsBusy;
            // ViewModel.StepNumber is formatted into the localized InJob.StepNumber pattern; with
            // no step, the label is blank.
            _labelStepNumber.Text = step == null ? string.Empty : string.Format(InJob.StepNumber, ViewModel.StepNumber);
            _buttonNext.Enabled = ready;
            _buttonNotes.Enabled = ready;
            _buttonPrevious.Enabled = ready && ViewModel.CanGoBack;
            // Invisible, not Gone, keeps the button's space, so the bar does not shift when going
            // back becomes possible.
            _buttonPrevious.Visibility = step != null && ViewModel.CanGoBack ? ViewStates.Visible : ViewStates.Invisible;
            // Shown only when the step has at least one asset. A null step or null Assets compares
            // as false, so the button is hidden and takes no space.
            _buttonAttachments.Visibility = step?.Assets?.Any() == true ? ViewStates.Visible : ViewStates.Gone;
            // The loop row follows the view model's flag alone, even before a step loads. Its
            // buttons are still disabled at that point through ready.
            _layoutLoop.Visibility = ViewModel.IsLoopStep ? ViewStates.Visible : ViewStates.Gone;
            _buttonNextLoop.Enabled = ready;
            _buttonDeleteLoop.Enabled = ready;
        }

        private void ShowMessage(string title, string message, Action onOk = null)
        {
            // When onOk is given it becomes the positive action; the unable-to-start alert passes
            // Finish so that OK leaves the screen.
            AlertFactory.GetAlert(this, title, message, GenericStrings.Ok, onPositive: onOk).Show();
        }

        private async void ButtonNext_Click(object sender, EventArgs e)
        {
            // The keyboard is hidden before the step changes, so it does not stay open after the
            // current step's fragment is replaced.
            this.HideSoftKeyboard();
            await ViewModel.GoToNextStepAsync();
        }

        private async void ButtonPrevious_Click(object sender, EventArgs e)
        {
            this.HideSoftKeyboard();
            await ViewModel.GoToPreviousStepAsync();
        }

        private void ButtonNotes_Click(object sender, EventArgs e)
        {
            // The current notes go out in the intent, and the edited text returns through
            // OnActivityResult under NotesRequestCode. With no step, null notes are sent.
            StartActivityForResult(StepNotesNavigation.CreateNavigationIntent(this, ViewModel.CurrentStepViewModel?.Notes), NotesRequestCode);
        }

        private void ButtonAttachments_Click(object sender, EventArgs e)
        {
            // The step view model handles the scroll. With no current step, nothing happens.
            ViewModel.CurrentStepViewModel?.ScrollToAttachments();
        }

        private async void ButtonNextLoop_Click(object sender, EventArgs e)
        {
            await ViewModel.NextLoopAsync();
        }

        private void ButtonDeleteLoop_Click(object sender, EventArgs e)
        {
            // Deleting a loop needs confirmation. The dialog shows the step's title, only OK calls
            // DeleteLoopAsync, and Cancel does nothing.
            AlertFactory.GetAlert(this, InJob.DeleteLoop, ViewModel.CurrentStepViewModel?.Title, GenericStrings.Ok,
                negativeButtonText: GenericStrings.Cancel, onPositive: async () => await ViewModel.DeleteLoopAsync()).Show();
        }
    }
}
