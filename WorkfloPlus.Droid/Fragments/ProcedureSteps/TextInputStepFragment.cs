/*
 * Shows a single text field with a hint, filled at creation with the first stored value. Between
 * OnStart and OnStop, each edit is sent to TrimAndSetSingularValue and Done hides the keyboard.
 * When ValidationFailed changes, the field's background is tinted or cleared, and ValuesCleared
 * empties the field.
 */
using System;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using AndroidXColor = AndroidX.Core.Content.ContextCompat;
using ControlsColor = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Color;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps
{
    /// <summary>
    /// A line of text: every edit is the step's value (trimmed); Done closes the keyboard.
    /// </summary>
    public class TextInputStepFragment : BaseStepFragment<TextInputStepViewModel>
    {
        private EditText _inputText;

        public TextInputStepFragment(TextInputStepViewModel textInputStepViewModel) : base(textInputStepViewModel)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_text_input_step, container, false);
            _inputText = view.FindViewById<EditText>(Resource.Id.inputStepText);
            // LabelValidationInfo is a member of the base class and is assigned here.
            LabelValidationInfo = view.FindViewById<TextView>(Resource.Id.labelStepTextValidationInfo);

            _inputText.Hint = ViewModel.HintText;
            _inputText.ImeOptions = ImeAction.Done;
            // Only the first stored value is shown. It is set before OnStart attaches TextChanged,
            // so filling the field is not sent back as an edit.
            if (ViewModel.Values?.Length > 0)
            {
                _inputText.Text = ViewModel.Values[0];
            }
            LabelValidationInfo.Text = ViewModel.ValidationInfoText;
            // The label is hidden when the validation text is null, empty or only whitespace.
            LabelValidationInfo.Visibility = string.IsNullOrWhiteSpace(ViewModel.ValidationInfoText) ? ViewStates.Gone : ViewStates.Visible;
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // These handlers are removed in OnStop, so restarting the fragment does not attach
            // them twice.
            _inputText.TextChanged += InputText_TextChanged;
            _inputText.EditorAction += InputText_EditorAction;
        }

        public override void OnStop()
        {
            base.OnStop();
            _inputText.TextChanged -= InputText_TextChanged;
            _inputText.EditorAction -= InputText_EditorAction;
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes are ignored while the fragment is detached, finishing, being removed or
            // hidden, so the views are not touched then.
            if (Activity == null || Activity.IsFinishing || IsRemoving || !IsVisible)
                return;

            if (e.PropertyName == nameof(ViewModel.ValidationFailed))
            {
                if (ViewModel.ValidationFailed)
                    _inputText.Background?.ApplyColourFilter(AndroidXColor.GetColor(Context, ControlsColor.validation));
                else
                    _inputText.Background?.ClearColorFilter();
            }
        }

        protected override void ValuesCleared(object sender, EventArgs e)
        {
            _inputText.Text = string.Empty;
        }

        protected override void SetColors()
        {
            // Loop steps use the loop grey and other steps use the workflow grey.
            _inputText.SetTextColor(AndroidXColor.GetColorStateList(Context, InJobActivity.IsLoopStep ? ControlsColor.loop_step_theme_grey : ControlsColor.workflow_step_theme_grey));
        }

        private void InputText_TextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.TrimAndSetSingularValue(_inputText.Text);
        }

        private void InputText_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Only Done is marked handled and closes the soft keyboard; other actions keep their
            // default handling.
            e.Handled = e.ActionId == ImeAction.Done;
            if (e.Handled)
            {
                Activity.HideSoftKeyboard();
            }
        }
    }
}
