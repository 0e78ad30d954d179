/*
 * Shows a numeric entry field and keeps it in step with the view model: OnCreateView inflates the
 * field and its validation label, and OnStart shows the stored value before attaching the
 * handlers. Between OnStart and OnStop, each text change is sent to TrimAndSetSingularValue, and a
 * scan in the linked barcode step makes ShowValue re-read the value. A ValidationFailed change
 * tints or clears the field's background, and ValuesCleared empties the field.
 */
using System;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Core.ViewModels.Support;
using AndroidXColor = AndroidX.Core.Content.ContextCompat;
using ControlsColor = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Color;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps
{
    /// <summary>
    /// A number typed in a numeric field; every edit is the step's value. A scan in a linked
    /// barcode step of the same form can change the value, and the field then shows it.
    /// </summary>
    public class NumericStepFragment : BaseStepFragment<NumericStepViewModel>, ILinkedBarcodeStepScannedBarcodeListener
    {
        private EditText _inputNumber;

        public NumericStepFragment(NumericStepViewModel numericStepViewModel) : base(numericStepViewModel)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_numeric_step, container, false);
            _inputNumber = view.FindViewById<EditText>(Resource.Id.inputStepNumber);
            // LabelValidationInfo is a member of the base class and is assigned here.
            LabelValidationInfo = view.FindViewById<TextView>(Resource.Id.labelStepNumberValidationInfo);

            _inputNumber.ImeOptions = ImeAction.Done;
            LabelValidationInfo.Text = ViewModel.ValidationInfoText;
            // The label is hidden when the validation text is null, empty or only whitespace, for
            // example "  ".
            LabelValidationInfo.Visibility = string.IsNullOrWhiteSpace(ViewModel.ValidationInfoText) ? ViewStates.Gone : ViewStates.Visible;
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // The shown value is re-read first, so it is not taken for an edit.
            ShowValue();
            // Each handler attached here is removed in OnStop, so restarting the fragment does not
            // attach it twice.
            _inputNumber.TextChanged += InputNumber_TextChanged;
            _inputNumber.EditorAction += InputNumber_EditorAction;
            // Registering here means a scan in the linked barcode step calls
            // LinkedBarcodeStepScannedBarcode. OnStop clears it, so a stopped fragment is not
            // called.
            ViewModel.LinkedBarcodeStepScannedBarcodeListener = this;
        }

        public override void OnStop()
        {
            base.OnStop();
            _inputNumber.TextChanged -= InputNumber_TextChanged;
            _inputNumber.EditorAction -= InputNumber_EditorAction;
            ViewModel.LinkedBarcodeStepScannedBarcodeListener = null;
        }

        public void LinkedBarcodeStepScannedBarcode()
        {
            // The field is updated through RunOnUiThread; when the fragment has no Activity, the
            // update is skipped.
            Activity?.RunOnUiThread(ShowValue);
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
                    _inputNumber.Background?.ApplyColourFilter(AndroidXColor.GetColor(Context, ControlsColor.validation));
                else
                    _inputNumber.Background?.ClearColorFilter();
            }
        }

        protected override void ValuesCleared(object sender, EventArgs e)
        {
            _inputNumber.Text = string.Empty;
        }

        protected override void SetColors()
        {
            // Loop steps use the loop grey and other steps use the workflow grey.
            _inputNumber.SetTextColor(AndroidXColor.GetColorStateList(Context, InJobActivity.IsLoopStep ? ControlsColor.loop_step_theme_grey : ControlsColor.workflow_step_theme_grey));
        }

        private void ShowValue()
        {
            // A null or empty Values shows an empty field; otherwise only the first value is
            // shown, so ["12"] shows "12".
            var value = ViewModel.Values?.Length > 0 ? ViewModel.Values[0] : string.Empty;
            // The text is set only when it differs, because setting it raises TextChanged and
            // would send the same value back as an edit.
            if (_inputNumber.Text != value)
            {
                _inputNumber.Text = value;
            }
        }

        private void InputNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.TrimAndSetSingularValue(_inputNumber.Text);
        }

        private void InputNumber_EditorAction(object sender, TextView.EditorActionEventArgs e)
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
