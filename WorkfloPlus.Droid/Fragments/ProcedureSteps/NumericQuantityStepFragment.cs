/*
 * Screen for a numeric quantity step: an EditText holds the value, with add and subtract buttons
 * that change it by one. Every text change is passed to the view model's TrimAndSetSingularValue.
 * The view model's first value is written back to the box on creation, on start and when a linked
 * barcode step reports a scan. Handlers and the barcode listener are attached in OnStart and
 * removed in OnStop, while validation failures tint the box and cleared values empty it.
 */
using System;
using Android.Text;
using Android.Views;
using Android.Widget;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Droid.Fragments.ControlFragments;
using AndroidViewColor = Android.Resource.Color;
using ControlsColor = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Color;
using AndroidXColor = AndroidX.Core.Content.ContextCompat;
using Android.OS;
using Android.Views.InputMethods;
using Android.Content;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps
{
    public class NumericQuantityStepFragment : BaseStepFragment<NumericQuantityStepViewModel>, ILinkedBarcodeStepScannedBarcodeListener
    {
        private ImageButton _buttonAdd;
        private ImageButton _buttonSubtract;
        private EditText _inputValue;

        public NumericQuantityStepFragment(NumericQuantityStepViewModel numericQuantityStepViewModel) : base(numericQuantityStepViewModel)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Presentation.Controls.Droid.Resource.Layout.procedure_step_numeric_input_view, container, false);

            _buttonAdd = view.FindViewById<ImageButton>(Presentation.Controls.Droid.Resource.Id.button_add);
            _buttonSubtract = view.FindViewById<ImageButton>(Presentation.Controls.Droid.Resource.Id.button_subtract);
            _inputValue = view.FindViewById<EditText>(Presentation.Controls.Droid.Resource.Id.input_value);
            // Assigned here so SetColors, which the base class calls later from OnViewCreated, can
            // colour it.
            LabelValidationInfo = view.FindViewById<TextView>(Presentation.Controls.Droid.Resource.Id.label_validation_info);
            SetText();

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            _buttonAdd.Click += ButtonAdd_Click;
            _buttonSubtract.Click += ButtonSubtract_Click;
            _inputValue.TextChanged += InputTextInput_TextChanged;
            // While started, this fragment is the view model's listener for scans from a linked
            // barcode step; OnStop clears it.
            ViewModel.LinkedBarcodeStepScannedBarcodeListener = this;
            // TextChanged is already attached, so writing the stored value here also passes it
            // back through TrimAndSetSingularValue.
            SetValueDisplay();
        }

        public override void OnStop()
        {
            base.OnStop();
            _buttonAdd.Click -= ButtonAdd_Click;
            _buttonSubtract.Click -= ButtonSubtract_Click;
            _inputValue.TextChanged -= InputTextInput_TextChanged;
            ViewModel.LinkedBarcodeStepScannedBarcodeListener = null;
        }

        public void LinkedBarcodeStepScannedBarcode()
        {
            SetValueDisplay();
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Skips updates when the activity is finishing, the fragment is being removed or the
            // fragment is not visible.
            if (Activity.IsFinishing || IsRemoving || !IsVisible)
            {
                return;
            }

            if (e.PropertyName == nameof(ViewModel.ValidationFailed))
            {
                if (ViewModel.ValidationFailed)
                {
                    // A failed validation tints the input background with the validation colour; a
                    // pass clears the tint.
                    _inputValue.Background.ApplyColourFilter(AndroidXColor.GetColor(Context, ControlsColor.validation));
                }
                else if (!ViewModel.ValidationFailed)
                {
                    _inputValue.Background.ClearColorFilter();
                }
            }
        }

        protected override void ValuesCleared(object sender, EventArgs e)
        {
            // This also raises TextChanged, so while the fragment is started the empty text is
            // sent to the view model too.
            _inputValue.Text = string.Empty;
        }

        protected override void SetColors()
        {
            _inputValue.BackgroundTintList = AndroidXColor.GetColorStateList(InJobActivity, ControlsColor.quantity_input_background);
            LabelValidationInfo.SetTextColor(AndroidXColor.GetColorStateList(InJobActivity, ControlsColor.quantity_input_background));

            // Buttons and input text use the loop-theme grey on loop steps and the workflow grey
            // otherwise.
            if (InJobActivity.IsLoopStep)
            {
                _buttonAdd.Drawable.ApplyColourFilter(AndroidXColor.GetColor(Context, ControlsColor.loop_step_theme_grey));
                _buttonSubtract.Drawable.ApplyColourFilter(AndroidXColor.GetColor(Context, ControlsColor.loop_step_theme_grey));
                _inputValue.SetTextColor(AndroidXColor.GetColorStateList(InJobActivity, ControlsColor.loop_step_theme_grey));
            }
            else
            {
                _buttonAdd.Drawable.ApplyColourFilter(AndroidXColor.GetColor(Context, ControlsColor.workflow_step_theme_grey));
                _buttonSubtract.Drawable.ApplyColourFilter(AndroidXColor.GetColor(Context, ControlsColor.workflow_step_theme_grey));
                _inputValue.SetTextColor(AndroidXColor.GetColorStateList(InJobActivity, ControlsColor.workflow_step_theme_grey));
            }
        }

        private void InputTextInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every change, including text set by code such as the add and subtract
            // buttons.
            ViewModel.TrimAndSetSingularValue(_inputValue.Text);
        }

        private void SetText()
        {
            LabelValidationInfo.Text = ViewModel.ValidationInfoText;
            SetValueDisplay();
        }

        private void SetValueDisplay()
        {
            // Only the first value is shown; a null or empty Values array leaves the current text
            // as it is.
            if (ViewModel.Values?.Length > 0)
            {
                _inputValue.Text = ViewModel.Values[0];
            }
        }

        private void ButtonAdd_Click(object sender, EventArgs e)
        {
            // If the text does not parse, value stays 0, so Add shows 1; 4.5 becomes 5.5.
            double.TryParse(_inputValue.Text, out double value);
            // A value equal to double.MaxValue leaves the text unchanged.
            if (Math.Abs(value - double.MaxValue) < double.Epsilon)
            {
                return;
            }

            value++;
            _inputValue.Text = $"{value}";
        }

        private void ButtonSubtract_Click(object sender, EventArgs e)
        {
            // Same parsing as Add: unparsable text counts as 0, so Subtract shows -1, and 4.5
            // becomes 3.5.
            double.TryParse(_inputValue.Text, out double value);
            if (Math.Abs(value - double.MaxValue) < double.Epsilon)
            {
                return;
            }

            value--;
            _inputValue.Text = $"{value}";
        }
    }
}
