/*
 * Runs a job's steps on the headset. OnCreate reads the job id from the intent and awaits
 * Initialize on the core view model. After that, every CurrentStepViewModel change arrives through
 * ViewModel_PropertyChanged, and ShowCurrentStep swaps the matching step fragment into frame_step.
 * SetHelp rebuilds the visible buttons and the spoken command list from the flags it is given, and
 * GoToNextStep carries the unsupported-step flag into the view model. Button handlers are attached
 * in OnStart and detached in OnStop, so taps are handled only while the screen is started. The
 * view model reports alerts, step warnings and job completion back through ShowAlert,
 * ShowStepWarningAlert and Navigate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Lifecycle;
using Autofac;
using Presentation.Droid.Alerts;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.JobDetails;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Realwear.Activities.Navigation;
using WorkfloPlus.Realwear.Extensions;
using WorkfloPlus.Realwear.Fragments.ProcedureSteps;
using WorkfloPlus.Realwear.Fragments.ProcedureSteps.Decision;
using Fragment = AndroidX.Fragment.App.Fragment;
using InJobStrings = WorkfloPlus.Core.LocalizationStrings.InJob.InJob;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace WorkfloPlus.Realwear.Activities.InJob
{
    /// <summary>
    /// Works through a job's steps hands-free: the current step's fragment (which takes its view
    /// model from this activity's AndroidX InJobViewModel), the step's assets, and Previous Step /
    /// Next Step (an approval step goes on by itself once approved). A step the headset cannot show
    /// is passed with Skip Step (no validation). Back goes to the previous step, and from the first
    /// one pauses the job and leaves.
    /// </summary>
    [Activity(Theme = "@style/AppTheme")]
    public class InJobActivity : BaseActivity<Core.ViewModels.InJobViewModel>, INavigator, IHostCapability, IAlert, IStepWarningAlert
    {
        /// <summary>
        /// The decision grid shows at most six options (the number icons).
        /// </summary>
        private const int MaxDecisionOptions = 6;

        private Toolbar _toolbar;
        private Button _buttonPreviousStep;
        private Button _buttonNextStep;
        private Button _buttonOk;
        private Button _buttonWarning;
        private Button _buttonRepeat;
        /// <summary>
        /// The step whose fragment was last committed. ShowCurrentStep compares against it by
        /// reference, so a repeated change notice for the same step does not recreate the fragment.
        /// </summary>
        private BaseStepViewModel _shownStep;
        /// <summary>
        /// True when the current step fell through to NotImplementedStepFragment. It is passed to
        /// GoToNextStepAsync and turns the Next Step label into Skip Step.
        /// </summary>
        private bool _isUnsupportedStep;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_in_job);

            // ViewModelProvider returns the instance scoped to this activity, which is kept across
            // configuration changes. It is given the core view model here, before ShowCurrentStep
            // creates any step fragment.
            var jobViewModel = (AndroidViewModels.InJobViewModel)new ViewModelProvider(this)
                .Get(Java.Lang.Class.FromType(typeof(AndroidViewModels.InJobViewModel)));
            jobViewModel.CoreViewModel = ViewModel;
            // Registers this activity as the host before Initialize runs below.
            ViewModel.RegisterHostCapability(this);
            ViewModel.TrackViewStartEvent();

            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            // The title is blank until the job has loaded; it is set again with the job instance
            // name once Initialize succeeds.
            SetupToolbar(_toolbar, GenericStrings.NavigateBack, string.Empty, GenericStrings.ShowHelp);
            _buttonPreviousStep = FindViewById<Button>(Resource.Id.button_previous_step);
            _buttonNextStep = FindViewById<Button>(Resource.Id.button_next_step);
            _buttonOk = FindViewById<Button>(Resource.Id.button_ok);
            _buttonWarning = FindViewById<Button>(Resource.Id.button_warning);
            _buttonRepeat = FindViewById<Button>(Resource.Id.button_repeat);
            _buttonPreviousStep.Text = InJobStrings.PreviousStep;
            _buttonOk.Text = GenericStrings.Ok;
            _buttonWarning.Text = GenericStrings.Warning;
            _buttonRepeat.Text = InJobStrings.Repeat;

            // OnCreate is async void and returns at this await, so OnStart can attach the button
            // handlers before the job has loaded. If Initialize returns false, no title or step is
            // shown here.
            if (await ViewModel.Initialize(InJobActivityNavigation.ExtractJobInstanceIdFromNavigationIntent(Intent)))
            {
                SetupToolbar(_toolbar, GenericStrings.NavigateBack, ViewModel.JobInstanceName, GenericStrings.ShowHelp);
                // ShowCurrentStep ignores a step that is already shown, so this call does nothing
                // if a CurrentStepViewModel change has already displayed the first step.
                ShowCurrentStep();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            _buttonPreviousStep.Click += ButtonPreviousStep_Click;
            _buttonNextStep.Click += ButtonNextStep_Click;
            // OK shares the Next Step handler, so it moves on in the same way, including skipping
            // validation on an unsupported step.
            _buttonOk.Click += ButtonNextStep_Click;
            _buttonWarning.Click += ButtonWarning_Click;
            _buttonRepeat.Click += ButtonRepeat_Click;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _buttonPreviousStep.Click -= ButtonPreviousStep_Click;
            _buttonNextStep.Click -= ButtonNextStep_Click;
            _buttonOk.Click -= ButtonNextStep_Click;
            _buttonWarning.Click -= ButtonWarning_Click;
            _buttonRepeat.Click -= ButtonRepeat_Click;
        }

        public BaseStepViewModel GetCurrentViewModel() => ViewModel.CurrentStepViewModel;

        /// <summary>
        /// Validates (unless the headset cannot show the step) and saves the current step and moves
        /// on (the job completes after the last).
        /// </summary>
        public Task GoToNextStep() => ViewModel.GoToNextStepAsync(_isUnsupportedStep);

        /// <summary>
        /// The current step's voice commands, after the screen's own: showFullDescription (Read
        /// More), okayCommand (OK, as Next Step), information (the step's warning), selectItems (the
        /// decision options), photos / photo (capture, and view the ones taken), showOptions,
        /// videos / video, repeatCommand (the step read aloud). The asset bar's commands come last.
        /// </summary>
        public void SetHelp(bool showFullDescription, bool okayCommand = false, bool information = false, bool selectItems = false,
            bool photos = false, bool photo = false, bool showOptions = false, bool videos = false, bool video = false,
            bool repeatCommand = false)
        {
            // Button visibility is set first because the command list below is read back from
            // which buttons are visible.
            var step = ViewModel.CurrentStepViewModel;
            _buttonOk.Visibility = okayCommand ? ViewStates.Visible : ViewStates.Gone;
            // The warning button needs both the flag and warning text on the step; with no current
            // step it is hidden.
            _buttonWarning.Visibility = information && step?.HasWarningText == true ? ViewStates.Visible : ViewStates.Gone;
            _buttonRepeat.Visibility = repeatCommand ? ViewStates.Visible : ViewStates.Gone;

            // Navigate Back is always the first spoken command.
            var commands = new List<string> { GenericStrings.NavigateBack };
            // On the first step this button is Invisible rather than Gone, so it is left out of
            // the commands by checking for Visible.
            if (_buttonPreviousStep.Visibility == ViewStates.Visible)
            {
                commands.Add(_buttonPreviousStep.Text);
            }

            // Adds Next Step or Skip Step, OK, Warning and Repeat in that order, each only if
            // visible. Next Step is Gone on an approval step that is not yet approved.
            commands.AddRange(new[] { _buttonNextStep, _buttonOk, _buttonWarning, _buttonRepeat }.Where(b => b.Visibility == ViewStates.Visible).Select(b => b.Text));
            if (showFullDescription)
            {
                commands.Add(GenericStrings.FullDescriptionButtonLabel);
            }

            if (selectItems && step is DecisionStepViewModel decision && decision.ConnectionTypeList.Any())
            {
                // The range is capped at the six number icons. For example, a decision with 9
                // options gives the range 1 to 6, one with 3 options gives 1 to 3, and an empty
                // list adds nothing.
                commands.Add(string.Format(GenericStrings.SelectItemRange, 1, Math.Min(MaxDecisionOptions, decision.ConnectionTypeList.Count)));
            }

            // Capture Photo is offered for either flag, but View Photos only for the plural flag;
            // the video commands below follow the same rule.
            if (photos || photo)
            {
                commands.Add(InJobStrings.CapturePhoto);
            }

            if (photos)
            {
                commands.Add(InJobStrings.ViewPhotos);
            }

            if (showOptions)
            {
                commands.Add(InJobStrings.ShowOptions);
            }

            if (videos || video)
            {
                commands.Add(InJobStrings.CaptureVideo);
            }

            if (videos)
            {
                commands.Add(InJobStrings.ViewVideos);
            }

            // With no step, or a step whose Assets is null, an empty array is passed so no asset
            // commands are added.
            commands.AddAssetHelpCommands(step?.Assets ?? new string[0]);
            SetHelpCommands(commands);
        }

        /// <summary>
        /// The job is complete: the headset goes back to the dashboard.
        /// </summary>
        public void Navigate<T>(object navigationObject = null) where T : BaseViewModel
        {
            // Any other view model type is ignored here.
            if (typeof(T) == typeof(JobCompleteViewModel))
            {
                Toast.MakeText(this, InJobStrings.Complete, ToastLength.Long).Show();
                // ClearTop closes the activities above an existing LandingActivity in the task,
                // and Finish then closes this one.
                StartActivity(new Android.Content.Intent(this, typeof(LandingActivity)).SetFlags(Android.Content.ActivityFlags.ClearTop));
                Finish();
            }
        }

        public void ShowAlert(int id)
        {
            // Alerts are skipped once the activity is finishing.
            if (IsFinishing)
            {
                return;
            }

            // The dialog is built inside RunOnUiThread because ShowAlert may be called off the UI
            // thread.
            RunOnUiThread(() =>
            {
                switch (id)
                {
                    case Core.ViewModels.InJobViewModel.UnableToStartJobAlertId:
                        // Finish is passed as the alert's callback, so the screen closes after
                        // this alert instead of staying on a job that did not start.
                        AlertFactory.GetAlert(this, JobDetails.UnableToStartJobTitle, JobDetails.UnableToStartJobInstanceErrorMessage,
                            GenericStrings.Ok, null, null, Finish).Show();
                        break;
                    case Core.ViewModels.InJobViewModel.InvalidInputAlertId:
                        // Shows the view model's ValidationErrors text as the message.
                        AlertFactory.GetAlert(this, GenericStrings.InvalidInput, ViewModel.ValidationErrors, GenericStrings.Ok).Show();
                        break;
                    case Core.ViewModels.InJobViewModel.UnableToCompleteJobAlertId:
                        AlertFactory.GetAlert(this, GenericStrings.Error, InJobStrings.UnableToCompleteJobMessage, GenericStrings.Ok).Show();
                        break;
                }
            });
        }

        public void ShowStepWarningAlert(string warningText)
        {
            RunOnUiThread(() => AlertFactory.GetAlert(this, GenericStrings.Warning, warningText, GenericStrings.Ok).Show());
        }

        public override async void OnBackPressed()
        {
            OnUserInteraction();
            // CanGoBack is false only on the first step; there the job is paused, and Finish waits
            // until PauseAsync completes.
            if (ViewModel.CanGoBack)
            {
                // Returning here keeps a back step from also pausing the job.
                await ViewModel.GoToPreviousStepAsync();
                return;
            }

            await ViewModel.PauseAsync();
            Finish();
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.CurrentStepViewModel))
            {
                // The fragment swap is queued on the UI thread because the change notice may come
                // from another thread.
                RunOnUiThread(ShowCurrentStep);
            }
            else if (e.PropertyName == nameof(ViewModel.IsBusy))
            {
                RunOnUiThread(() =>
                {
                    // Both step buttons are disabled while the view model is busy, so another move
                    // is not requested while one is running.
                    _buttonNextStep.Enabled = !ViewModel.IsBusy;
                    _buttonPreviousStep.Enabled = !ViewModel.IsBusy;
                });
            }
        }

        private void ShowCurrentStep()
        {
            var step = ViewModel.CurrentStepViewModel;
            // The reference check against _shownStep keeps the current fragment, and what it
            // holds, when the same step is reported again. A finishing activity commits nothing.
            if (step == null || step == _shownStep || IsFinishing)
            {
                return;
            }

            _shownStep = step;
            // Invisible rather than Gone keeps the button's place in the layout on the first step.
            _buttonPreviousStep.Visibility = ViewModel.CanGoBack ? ViewStates.Visible : ViewStates.Invisible;
            var fragment = CreateStepFragment(step);
            // A step is unsupported when its type reached the default case of CreateStepFragment.
            _isUnsupportedStep = fragment is NotImplementedStepFragment;
            _buttonNextStep.Text = _isUnsupportedStep ? InJobStrings.SkipStep : InJobStrings.NextStep;
            // An approval step moves on by itself once approved (or overridden), not before.
            _buttonNextStep.Visibility = step is ApprovalStepViewModel { IsNextStepEnabled: false } ? ViewStates.Gone : ViewStates.Visible;
            // Replace removes the previous step's fragment from frame_step. Commit is scheduled,
            // so the new fragment appears after the current UI message is handled.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.frame_step, fragment).Commit();
        }

        /// <summary>
        /// The switch takes the first case that matches. Any step type not listed gets
        /// NotImplementedStepFragment, which ShowCurrentStep treats as unsupported.
        /// </summary>
        private static Fragment CreateStepFragment(BaseStepViewModel step)
        {
            switch (step)
            {
                case InstructionStepViewModel _: return new InstructionStepFragment();
                case TextInputStepViewModel _: return new TextInputStepFragment();
                case NumericQuantityStepViewModel _: return new NumericQuantityStepFragment();
                case NumericStepViewModel _: return new NumericStepFragment();
                case DecisionStepViewModel _: return new DecisionStepFragment();
                case BarcodeStepViewModel _: return new BarcodeStepFragment();
                case SelectionStepViewModel _: return new SelectionStepFragment();
                case MediaStepViewModel _: return new MediaStepFragment();
                case ApprovalStepViewModel _: return new ApprovalStepFragment();
                default: return new NotImplementedStepFragment();
            }
        }

        private async void ButtonNextStep_Click(object sender, EventArgs e)
        {
            OnUserInteraction();
            // Goes through GoToNextStep, so the unsupported flag reaches the view model and a Skip
            // Step tap bypasses validation.
            await GoToNextStep();
        }

        private async void ButtonPreviousStep_Click(object sender, EventArgs e)
        {
            OnUserInteraction();
            await ViewModel.GoToPreviousStepAsync();
        }

        private void ButtonWarning_Click(object sender, EventArgs e)
        {
            OnUserInteraction();
            // With no current step, null is passed as the warning text.
            ShowStepWarningAlert(ViewModel.CurrentStepViewModel?.WarningText);
        }

        private void ButtonRepeat_Click(object sender, EventArgs e)
        {
            OnUserInteraction();
            var step = ViewModel.CurrentStepViewModel;
            // Joins the title and description with a full stop, for example "Check valve. Open
            // cover". With no current step both parts are empty. The second argument is passed as
            // false.
            App.Container.Resolve<ITextToSpeechController>().Speak($"{step?.Title}. {step?.Description}", false);
        }
    }
}
