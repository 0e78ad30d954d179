/*
 * Shows a date and time step as two buttons, either of which the step's settings may hide, with a
 * validation hint below. OnCreateView fills in a value when the step has none, then shows it.
 * Picking in a dialog writes that part through the view model, and the resulting Values change
 * redraws the buttons on the UI thread. A ValidationFailed change recolours the hint, and clearing
 * the values triggers the fill-in again.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Droid.Fragments.ControlFragments;
using AndroidXColor = AndroidX.Core.Content.ContextCompat;
using ControlsColor = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Color;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps
{
    /// <summary>
    /// A date, a time or both, each chosen in its picker dialog from a button that shows it. An
    /// unanswered step starts at the current date and time.
    /// </summary>
    public class DateTimeInputStepFragment : BaseStepFragment<DateTimeInputStepViewModel>
    {
        /// <summary>
        /// Tags for the two picker dialogs in this fragment's child fragment manager.
        /// </summary>
        private const string DatePickerTag = "DateTimeInputStepDatePicker";
        private const string TimePickerTag = "DateTimeInputStepTimePicker";

        private Button _buttonDate;
        private Button _buttonTime;

        public DateTimeInputStepFragment(DateTimeInputStepViewModel dateTimeInputStepViewModel) : base(dateTimeInputStepViewModel)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_date_time_step, container, false);
            _buttonDate = view.FindViewById<Button>(Resource.Id.buttonStepDate);
            _buttonTime = view.FindViewById<Button>(Resource.Id.buttonStepTime);
            LabelValidationInfo = view.FindViewById<TextView>(Resource.Id.labelStepDateTimeValidationInfo);

            // Runs before ShowValue, so the buttons display the value filled in for an unanswered
            // step.
            ViewModel.InitializeStepValueIfNotSet();
            _buttonDate.Visibility = ViewModel.ShouldDisplayDate ? ViewStates.Visible : ViewStates.Gone;
            _buttonTime.Visibility = ViewModel.ShouldDisplayTime ? ViewStates.Visible : ViewStates.Gone;
            LabelValidationInfo.Text = ViewModel.ValidationInfoText;
            // The hint takes no space when its text is null, empty or only whitespace.
            LabelValidationInfo.Visibility = string.IsNullOrWhiteSpace(ViewModel.ValidationInfoText) ? ViewStates.Gone : ViewStates.Visible;
            ShowValue();
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Handlers are attached on each start and removed on each stop, so a picker can be
            // opened only between the two.
            _buttonDate.Click += ButtonDate_Click;
            _buttonTime.Click += ButtonTime_Click;
        }

        public override void OnStop()
        {
            base.OnStop();
            _buttonDate.Click -= ButtonDate_Click;
            _buttonTime.Click -= ButtonTime_Click;
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Notifications are dropped once the fragment has no activity, the activity is
            // finishing, or the fragment is being removed by a step change.
            if (Activity == null || Activity.IsFinishing || IsRemoving)
                return;

            if (e.PropertyName == nameof(ViewModel.Values))
            {
                Activity.RunOnUiThread(ShowValue);
            }
            else if (e.PropertyName == nameof(ViewModel.ValidationFailed))
            {
                // The hint turns to the validation colour when validation fails and back to grey
                // once it passes.
                LabelValidationInfo.SetTextColor(AndroidXColor.GetColorStateList(Context, ViewModel.ValidationFailed ? ControlsColor.validation : ControlsColor.workflow_step_theme_grey));
            }
        }

        /// <summary>
        /// A cleared step shows the current date and time again, as a new one does.
        /// </summary>
        protected override void ValuesCleared(object sender, EventArgs e)
        {
            // Calls the same fill-in that OnCreateView uses.
            ViewModel.InitializeStepValueIfNotSet();
        }

        protected override void SetColors()
        {
            // Loop steps use the loop grey on both buttons; other steps use the workflow grey.
            var colour = AndroidXColor.GetColorStateList(Context, InJobActivity.IsLoopStep ? ControlsColor.loop_step_theme_grey : ControlsColor.workflow_step_theme_grey);
            _buttonDate.SetTextColor(colour);
            _buttonTime.SetTextColor(colour);
        }

        private void ShowValue()
        {
            _buttonDate.Text = ViewModel.GetDateComponentDisplayText();
            _buttonTime.Text = ViewModel.GetTimeComponentDisplayText();
        }

        private void ButtonDate_Click(object sender, EventArgs e)
        {
            var picker = new DatePickerFragment();
            // The picker opens on the step's current date part, and the chosen date goes back
            // through SetDateComponent.
            picker.SetSelectedDate(ViewModel.GetDateComponent());
            picker.DateSelected += (s, args) => ViewModel.SetDateComponent(args.SelectedDate);
            // Shown through ChildFragmentManager, so the dialog belongs to this fragment and not
            // to the activity's manager.
            picker.Show(ChildFragmentManager, DatePickerTag);
        }

        private void ButtonTime_Click(object sender, EventArgs e)
        {
            var picker = new TimePickerFragment();
            // The picker opens on the step's current time part, and the chosen time goes back
            // through SetTimeComponent.
            picker.SetSelectedTime(ViewModel.GetTimeComponent());
            picker.TimeSelected += (s, args) => ViewModel.SetTimeComponent(args.SelectedTime);
            picker.Show(ChildFragmentManager, TimePickerTag);
        }
    }
}
