/*
 * Shows a barcode step whose single value can be typed or scanned. Typed text flows through
 * TextChanged into the view model, while a scan launches the RealWear barcode reader with
 * StartActivityForResult. The returned code comes back in OnActivityResult, is handed to the view
 * model and written back into the text box. Input handlers are attached in OnStart and removed in
 * OnStop, and the description layout listener lives from OnCreateView to OnDestroyView.
 */
using System;

using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;

using Cyriro.Mobile.Application.Support.Extensions.Droid;

using WorkfloPlus.AndroidViewModels;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Realwear.Activities.Navigation;
using WorkfloPlus.Realwear.Extensions;

namespace WorkfloPlus.Realwear.Fragments.ProcedureSteps
{
    public class BarcodeStepFragment : BaseStepFragment<BarcodeStepViewModel>, ViewTreeObserver.IOnGlobalLayoutListener
    {
        /// <summary>
        /// Request code shared by StartActivityForResult and OnActivityResult so the scanner's
        /// reply can be recognised.
        /// </summary>
        private const int BarcodeRequestCode = 1984;

        /// <summary>
        /// Intent action and extras of the RealWear barcode reader; each CODE_ extra enables one
        /// code type, and RESULT carries the scanned text back.
        /// </summary>
        private const string ScanBarcode = "com.realwear.barcodereader.intent.action.SCAN_BARCODE";
        private const string ExtraResult = "com.realwear.barcodereader.intent.extra.RESULT";
        private const string ExtraCode128 = "com.realwear.barcodereader.intent.extra.CODE_128";
        private const string ExtraCodeDm = "com.realwear.barcodereader.intent.extra.CODE_DM";
        private const string ExtraCodeEanUpc = "com.realwear.barcodereader.intent.extra.CODE_EAN_UPC";
        private const string ExtraCodeQr = "com.realwear.barcodereader.intent.extra.CODE_QR";

        private Button _buttonReadMore;
        private Button _buttonShowKeyboard;
        private Button _buttonScanCode;
        private EditText _inputTextInput;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_procedure_step_barcode, container, false);

            LabelTitle = view.FindViewById<TextView>(Resource.Id.stepTitle);
            LabelDescription = view.FindViewById<TextView>(Resource.Id.stepDescription);
            LabelValidationInfo = view.FindViewById<TextView>(Resource.Id.stepValidationInfo);

            _inputTextInput = view.FindViewById<EditText>(Resource.Id.inputText);

            _buttonReadMore = view.FindViewById<Button>(Resource.Id.buttonReadMore);
            _buttonShowKeyboard = view.FindViewById<Button>(Resource.Id.buttonShowKeyboard);
            _buttonScanCode = view.FindViewById<Button>(Resource.Id.buttonScanCode);

            // Restores a stored value; this runs before OnStart subscribes TextChanged, so the
            // prefill is not sent back to the view model.
            if (ViewModel.Values?.Length > 0)
            {
                _inputTextInput.SetText(ViewModel.Values[0], true);
            }

            SetText();
            SetVisibility();
            LabelDescription.ViewTreeObserver.AddOnGlobalLayoutListener(this);

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            _buttonReadMore.Click += ButtonReadMore_Click;
            _buttonShowKeyboard.Click += ButtonShowKeyboard_Click;
            _buttonScanCode.Click += ButtonScanCode_Click;
            _inputTextInput.TextChanged += InputTextInput_TextChanged;
        }

        public override void OnStop()
        {
            base.OnStop();

            _buttonReadMore.Click -= ButtonReadMore_Click;
            _buttonShowKeyboard.Click -= ButtonShowKeyboard_Click;
            _buttonScanCode.Click -= ButtonScanCode_Click;
            _inputTextInput.TextChanged -= InputTextInput_TextChanged;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            LabelDescription.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Only a successful scan with the matching request code and returned data is used; a
            // cancelled scan leaves the value unchanged.
            if (resultCode == (int)Android.App.Result.Ok && requestCode == BarcodeRequestCode && data != null)
            {
                // GetStringExtra gives null when the reader returned no RESULT extra, and that
                // null is passed on as is.
                var barcode = data.GetStringExtra(ExtraResult);

                ViewModel.HandleBarcodeScanned(barcode);

                // update TB text after HandleBarcodeScanned has been called - don't trust the event firing it.
                _inputTextInput.SetText(ViewModel.Values[0], true);
            }
        }

        public void OnGlobalLayout()
        {
            CheckDescriptionLength();
        }

        private void SetText()
        {
            LabelTitle.Text = ViewModel.Title;
            LabelDescription.Text = ViewModel.Description;

            _inputTextInput.Hint = ViewModel.HintText;

            _buttonReadMore.Text = GenericStrings.FullDescriptionButtonLabel;
            _buttonShowKeyboard.Text = GenericStrings.Keyboard;
            _buttonScanCode.Text = GenericStrings.ScanCode;
        }

        private void SetVisibility()
        {
            // The validation hint is hidden when its text is null, empty or whitespace only.
            LabelValidationInfo.Visibility = string.IsNullOrWhiteSpace(ViewModel.ValidationInfoText)
                ? ViewStates.Gone
                : ViewStates.Visible;
        }

        /// <summary>
        /// Same measurement as the approval step: measured height over line height with integer
        /// division sets the line budget, e.g. 200 px / 50 px gives 4, and the read-more button and
        /// first help flag appear only if the last allowed line is ellipsised.
        /// </summary>
        private void CheckDescriptionLength()
        {
            var measuredHeight = LabelDescription.MeasuredHeight;
            var lineHeight = LabelDescription.LineHeight;

            var visibleLines = lineHeight == 0 ? 1 : measuredHeight / lineHeight;

            // A null Layout is built through OnPreDraw so the line and ellipsis counts below can
            // be read.
            if (LabelDescription.Layout == null)
            {
                LabelDescription.OnPreDraw();
            }

            if (visibleLines >= 1 && visibleLines < LabelDescription.MaxLines)
            {
                LabelDescription.SetMaxLines(visibleLines);
            }

            if (LabelDescription.Layout.LineCount < LabelDescription.MaxLines || LabelDescription.Layout.GetEllipsisCount(LabelDescription.MaxLines - 1) == 0)
            {
                _buttonReadMore.Visibility = ViewStates.Gone;
                InJobActivity.SetHelp(false, false, false, false, false, false, false, false, false);
            }
            else
            {
                _buttonReadMore.Visibility = ViewStates.Visible;
                InJobActivity.SetHelp(true, false, false, false, false, false, false, false, false);
            }
        }

        /// <summary>
        /// Every edit counts as user interaction and sends the whole current text to
        /// TrimAndSetSingularValue.
        /// </summary>
        private void InputTextInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            InJobActivity.OnUserInteraction();
            ViewModel.TrimAndSetSingularValue(_inputTextInput.Text);
        }

        private void ButtonReadMore_Click(object sender, EventArgs e)
        {
            var intent = TextDetailActivityNavigation.CreateNavigationIntent(Context, ViewModel.Title, ViewModel.Title, ViewModel.Description);
            StartActivity(intent);
        }

        private void ButtonShowKeyboard_Click(object sender, EventArgs e)
        {
            InJobActivity.OnUserInteraction();
            Activity.ShowKeyboard(_inputTextInput);
        }

        private void ButtonScanCode_Click(object sender, EventArgs e)
        {
            InJobActivity.OnUserInteraction();

            // Enables the CODE_128, CODE_DM, CODE_EAN_UPC and CODE_QR options; the result returns
            // to OnActivityResult under BarcodeRequestCode.
            var intent = new Intent(ScanBarcode);

            intent.PutExtra(ExtraCode128, true);
            intent.PutExtra(ExtraCodeDm, true);
            intent.PutExtra(ExtraCodeEanUpc, true);
            intent.PutExtra(ExtraCodeQr, true);

            StartActivityForResult(intent, BarcodeRequestCode);
        }
    }
}
