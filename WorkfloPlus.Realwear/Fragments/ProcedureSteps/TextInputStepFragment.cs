/*
 * Collects one line of free text, typed or dictated. The input is forced to a single line with the
 * Done action, so the keyboard's Done key raises EditorAction, which stores the text, hides the
 * keyboard and awaits GoToNextStep on the host activity. The dictation button starts an activity
 * for the RealWear dictation action under a fixed request code. A successful result puts the
 * returned text in the input and goes through the same done path. Each text change also stores the
 * trimmed text, and the description is fitted to its label with the read-more toggle used by the
 * other step fragments.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using System.Threading.Tasks;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Realwear.Activities.Navigation;
using WorkfloPlus.Realwear.Extensions;

namespace WorkfloPlus.Realwear.Fragments.ProcedureSteps
{
    public class TextInputStepFragment : BaseStepFragment<TextInputStepViewModel>, ViewTreeObserver.IOnGlobalLayoutListener
    {
        /// <summary>
        /// Identifies the dictation result in OnActivityResult. Results for any other request code
        /// are ignored.
        /// </summary>
        private const int DictationRequestCode = 34;
        private const string ActionDictation = "com.realwear.keyboard.intent.action.DICTATION";
        /// <summary>
        /// Handlers for these fields are attached in OnStart and detached in OnStop.
        /// </summary>
        private Button _buttonReadMore, _buttonShowKeyboard, _buttonDictation;
        private EditText _inputTextInput;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_text_input_step, container, false);

            LabelTitle = view.FindViewById<TextView>(Resource.Id.LabelTitle);
            LabelDescription = view.FindViewById<TextView>(Resource.Id.LabelDescription);
            LabelValidationInfo = view.FindViewById<TextView>(Resource.Id.LabelValidationInfo);

            _inputTextInput = view.FindViewById<EditText>(Resource.Id.InputTextInput);
            _buttonReadMore = view.FindViewById<Button>(Resource.Id.ButtonReadMore);
            _buttonShowKeyboard = view.FindViewById<Button>(Resource.Id.ButtonShowKeyboard);
            _buttonDictation = view.FindViewById<Button>(Resource.Id.ButtonDictation);

            SetText();
            SetVisibility();

            LabelDescription.ViewTreeObserver.AddOnGlobalLayoutListener(this);
            // Done plus single-line input makes the keyboard show a Done key. Its EditorAction
            // reaches InputTextInput_Done with ImeAction.Done instead of inserting a newline.
            _inputTextInput.ImeOptions = ImeAction.Done;
            _inputTextInput.SetSingleLine();

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            LabelDescription.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
        }

        public override void OnStart()
        {
            base.OnStart();

            _buttonReadMore.Click += ButtonReadMore_Click;
            _buttonShowKeyboard.Click += ButtonShowKeyboard_Click;
            _buttonDictation.Click += ButtonDictation_Click;
            _inputTextInput.TextChanged += InputTextInput_TextChanged;
            _inputTextInput.EditorAction += InputTextInput_Done;
        }

        public override void OnStop()
        {
            base.OnStop();

            _buttonReadMore.Click -= ButtonReadMore_Click;
            _buttonShowKeyboard.Click -= ButtonShowKeyboard_Click;
            _buttonDictation.Click -= ButtonDictation_Click;
            _inputTextInput.TextChanged -= InputTextInput_TextChanged;
            _inputTextInput.EditorAction -= InputTextInput_Done;
        }

        /// <summary>
        /// Declared async void because it overrides a void callback while awaiting navigation.
        /// </summary>
        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Cancelled dictation or other result codes change nothing, so the input and the step
            // remain as they were.
            if (resultCode == (int)Result.Ok && requestCode == DictationRequestCode)
            {
                // When the intent carries no data, the literal text "Error" is written into the
                // input and then stored and submitted like dictated text.
                var result = data != null ? data.GetStringExtra("result") : "Error";

                _inputTextInput.Text = result;
                // Stores the dictated text, hides the keyboard and advances, as if the user had
                // pressed Done.
                await InputDoneAsync();
            }
        }

        public void OnGlobalLayout()
        {
            CheckDescriptionLength();
        }

        private void CheckDescriptionLength()
        {
            var descriptionLabelHeight = LabelDescription.MeasuredHeight;
            var lineHeight = LabelDescription.LineHeight;

            // Example: a 200 px label with 50 px lines fits 4 lines. A zero line height counts as
            // 1 line so the division cannot fail.
            var numOfLinesLabelCanContain = lineHeight == 0 ? 1 : descriptionLabelHeight / lineHeight;

            if (LabelDescription.Layout == null)
            {
                LabelDescription.OnPreDraw();
            }

            // MaxLines is lowered only, never raised, so repeated layout passes settle. A count of
            // 0 is ignored.
            if (numOfLinesLabelCanContain >= 1 && numOfLinesLabelCanContain < LabelDescription.MaxLines)
            {
                LabelDescription.SetMaxLines(numOfLinesLabelCanContain);
            }

            // The button is hidden unless the last allowed line is ellipsized. The first help flag
            // follows the button's visibility.
            if (LabelDescription.Layout.LineCount < LabelDescription.MaxLines ||
                /* cater for little rounding errors */
                LabelDescription.Layout.GetEllipsisCount(LabelDescription.MaxLines - 1) == 0)
            {
                _buttonReadMore.Visibility = ViewStates.Gone;
                InJobActivity.SetHelp(false, okayCommand: false, information: false, photo: false, repeatCommand: false);
            }
            else
            {
                _buttonReadMore.Visibility = ViewStates.Visible;
                InJobActivity.SetHelp(true, okayCommand: false, information: false, photo: false, repeatCommand: false);
            }
        }

        private void SetText()
        {
            LabelTitle.Text = ViewModel.Title;
            LabelDescription.Text = ViewModel.Description;
            LabelValidationInfo.Text = ViewModel.ValidationInfoText;

            _inputTextInput.Hint = ViewModel.HintText;

            // Only the first stored value is shown. A null or empty Values array leaves the input
            // blank and shows the hint.
            if (ViewModel.Values != null && ViewModel.Values.Length > 0)
            {
                _inputTextInput.SetText(ViewModel.Values[0], true);
            }

            _buttonReadMore.Text = GenericStrings.FullDescriptionButtonLabel;
            _buttonShowKeyboard.Text = GenericStrings.Keyboard;
            _buttonDictation.Text = GenericStrings.Dictation;
        }

        private void SetVisibility()
        {
            // Whitespace-only validation text hides the label.
            LabelValidationInfo.Visibility = string.IsNullOrWhiteSpace(ViewModel.ValidationInfoText) ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Occurs when the text is changed.
        /// </summary>
        private void InputTextInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each edit writes the trimmed text to the view model at once.
            StepValueChanged();
        }

        private void ButtonReadMore_Click(object sender, System.EventArgs e)
        {
            StartActivity(TextDetailActivityNavigation.CreateNavigationIntent(Context, ViewModel.Title, ViewModel.Title, ViewModel.Description));
        }

        private void ButtonShowKeyboard_Click(object sender, System.EventArgs e)
        {
            InJobActivity.OnUserInteraction();
            Activity.ShowKeyboard(_inputTextInput);
        }

        private void ButtonDictation_Click(object sender, System.EventArgs e)
        {
            // An implicit intent with only an action set. If no installed activity handles it,
            // StartActivityForResult throws ActivityNotFoundException.
            var i = new Intent(ActionDictation);
            StartActivityForResult(i, DictationRequestCode);
        }

        /// <summary>
        /// Only ImeAction.Done is acted on. Other editor actions pass through unhandled.
        /// </summary>
        private async void InputTextInput_Done(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == ImeAction.Done)
            {
                await InputDoneAsync();
            }
        }

        /// <summary>
        /// Stores the value first, so navigation sees the latest text. The keyboard is then hidden
        /// and the next step awaited.
        /// </summary>
        private async Task InputDoneAsync()
        {
            StepValueChanged();
            Activity.HideSoftKeyboard();
            await InJobActivity.GoToNextStep();
        }

        /// <summary>
        /// Shared by typing, Done and dictation, so each path reports the interaction and stores
        /// the trimmed text the same way.
        /// </summary>
        private void StepValueChanged()
        {
            InJobActivity.OnUserInteraction();
            ViewModel.TrimAndSetSingularValue(_inputTextInput.Text);
        }
    }
}
