/*
 * Shows a barcode step and feeds its value to the view model from three sources: the camera
 * scanner started by the button, a Bluetooth scanner when enabled, and the text field.
 * OnCreateView binds the views and resolves both scanners from the container, and OnStart and
 * OnStop attach and detach the handlers and the Bluetooth listener as a pair. Camera scans,
 * Bluetooth scans and the Done key all end in Scanned, which passes the code to
 * HandleBarcodeScanned and redraws the field. Plain typing goes to TrimAndSetSingularValue
 * instead.
 */
using System;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Autofac;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using Cyriro.Mobile.Components.BarcodeScanner;
using WorkfloPlus.Core;
using WorkfloPlus.Core.LocalizationStrings.InJob;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using AndroidXColor = AndroidX.Core.Content.ContextCompat;
using ControlsColor = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Color;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps
{
    /// <summary>
    /// A barcode, scanned with the camera, read by the Bluetooth scanner chosen in settings while
    /// the step is shown, or typed. A scan (or a typed code confirmed with Done) goes to the view
    /// model as a scan, so a linked step of the form hears of it; typing alone only sets the value.
    /// </summary>
    public class BarcodeStepFragment : BaseStepFragment<BarcodeStepViewModel>, IScannerListener
    {
        private EditText _inputBarcode;
        private Button _buttonScan;
        private IBarcodeScanner _barcodeScanner;
        private IBluetoothScanner _bluetoothScanner;
        /// <summary>
        /// True only while ShowValue writes the field, so TextChanged can tell the fragment's own
        /// writes from typing.
        /// </summary>
        private bool _showingScan;

        public BarcodeStepFragment(BarcodeStepViewModel barcodeStepViewModel) : base(barcodeStepViewModel)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_barcode_step, container, false);
            _inputBarcode = view.FindViewById<EditText>(Resource.Id.inputStepBarcode);
            _buttonScan = view.FindViewById<Button>(Resource.Id.buttonStepScanBarcode);
            LabelValidationInfo = view.FindViewById<TextView>(Resource.Id.labelStepBarcodeValidationInfo);
            _barcodeScanner = App.Container.Resolve<IBarcodeScanner>();
            _bluetoothScanner = App.Container.Resolve<IBluetoothScanner>();

            _buttonScan.Text = InJob.ScanBarcode;
            _inputBarcode.Hint = ViewModel.HintText;
            _inputBarcode.ImeOptions = ImeAction.Done;
            _inputBarcode.Enabled = ViewModel.BarcodeEditable;
            LabelValidationInfo.Text = ViewModel.ValidationInfoText;
            // The validation label is hidden when the view model gives no text or only whitespace.
            LabelValidationInfo.Visibility = string.IsNullOrWhiteSpace(ViewModel.ValidationInfoText) ? ViewStates.Gone : ViewStates.Visible;
            ShowValue();
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Handlers are added here and removed in OnStop, so repeated start and stop cycles
            // never stack duplicate subscriptions.
            _buttonScan.Click += ButtonScan_Click;
            _inputBarcode.TextChanged += InputBarcode_TextChanged;
            _inputBarcode.EditorAction += InputBarcode_EditorAction;
            // Bluetooth scanning runs only between OnStart and OnStop, and only when the scanner
            // reports it is enabled.
            if (_bluetoothScanner.IsEnabled)
            {
                _bluetoothScanner.SetListener(this);
                _bluetoothScanner.StartScanning();
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            _buttonScan.Click -= ButtonScan_Click;
            _inputBarcode.TextChanged -= InputBarcode_TextChanged;
            _inputBarcode.EditorAction -= InputBarcode_EditorAction;
            // Runs without checking IsEnabled, so it also runs when OnStart did not start
            // scanning.
            _bluetoothScanner.StopScanning();
            _bluetoothScanner.SetListener(null);
        }

        public void OnScan(string scannedString) => Scanned(scannedString);

        public void OnReconnectingToDevice() => ShowToast(InJob.BluetoothScannerReconnecting);

        public void OnConnectionFailure() => ShowToast(InJob.BluetoothScannerFailed);

        public void OnDeviceConnected() => ShowToast(InJob.BluetoothScannerConnected);

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Property changes that arrive while there is no live activity, or while the fragment
            // is being removed or is hidden, leave the field untouched.
            if (Activity == null || Activity.IsFinishing || IsRemoving || !IsVisible)
                return;

            if (e.PropertyName == nameof(ViewModel.ValidationFailed))
            {
                // A failed validation tints the field's background with the validation colour, and
                // passing clears the tint. A field with no background is left as it is.
                if (ViewModel.ValidationFailed)
                    _inputBarcode.Background?.ApplyColourFilter(AndroidXColor.GetColor(Context, ControlsColor.validation));
                else
                    _inputBarcode.Background?.ClearColorFilter();
            }
        }

        protected override void ValuesCleared(object sender, EventArgs e)
        {
            ShowValue();
        }

        protected override void SetColors()
        {
            _inputBarcode.SetTextColor(AndroidXColor.GetColorStateList(Context, InJobActivity.IsLoopStep ? ControlsColor.loop_step_theme_grey : ControlsColor.workflow_step_theme_grey));
        }

        private void Scanned(string barcode)
        {
            // Null or whitespace input, such as an empty field confirmed with Done, is dropped
            // before the view model sees it. Input that arrives after the activity is gone is
            // dropped too.
            if (string.IsNullOrWhiteSpace(barcode) || Activity == null || IsRemoving)
                return;

            InJobActivity.OnUserInteraction();
            ViewModel.HandleBarcodeScanned(barcode);
            ShowValue();
        }

        private void ShowValue()
        {
            _showingScan = true;
            // Only the first value is shown. A null or empty Values array gives an empty field.
            _inputBarcode.Text = ViewModel.Values?.Length > 0 ? ViewModel.Values[0] : string.Empty;
            _showingScan = false;
        }

        private void ShowToast(string text)
        {
            if (Activity != null && !IsRemoving)
                Toast.MakeText(Activity, text, ToastLength.Short).Show();
        }

        private async void ButtonScan_Click(object sender, EventArgs e)
        {
            // Inbound data sync is cancelled before the camera scan begins. Whatever ScanAsync
            // returns is then filtered by Scanned.
            InJobActivity.CancelInboundDataSync();
            Scanned(await _barcodeScanner.ScanAsync());
        }

        private void InputBarcode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing stores the trimmed text as the single value without raising a scan.
            if (!_showingScan)
                ViewModel.TrimAndSetSingularValue(_inputBarcode.Text);
        }

        private void InputBarcode_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Only the Done action is consumed, and other editor actions are left unhandled. Done
            // hides the keyboard and sends the typed text through Scanned, as if it had been
            // scanned.
            e.Handled = e.ActionId == ImeAction.Done;
            if (e.Handled)
            {
                Activity.HideSoftKeyboard();
                Scanned(_inputBarcode.Text);
            }
        }
    }
}
