/*
 * Collects one numeric value. Setup, the validation label, the read-more button and the
 * description-fitting layout check match NumericQuantityStepFragment. Typing and the keyboard's
 * Done action both go through StepValueChanged, which reports user interaction and stores the
 * trimmed text in the view model. Done also hides the soft keyboard and awaits the host activity's
 * GoToNextStep, so the step can be finished from the keyboard alone. Every event handler is
 * attached in OnStart and detached in OnStop.
 */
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
using WorkfloPlus.Realwear.Activities;
using WorkfloPlus.Realwear.Activities.Navigation;
using WorkfloPlus.Realwear.Extensions;

namespace WorkfloPlus.Realwear.Fragments.ProcedureSteps
{
    public class NumericStepFragment : BaseStepFragment<NumericStepViewModel>, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private Button _buttonReadMore, _buttonShowKeyboard;
        private EditText _inputTextInput;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_numeric_step, container, false);

            LabelTitle = view.FindViewById<TextView>(Resource.Id.LabelTitle);
            LabelDescription = view.FindViewById<TextView>(Resource.Id.LabelDescription);
            LabelValidationInfo = view.FindViewById<TextView>(Resource.Id.LabelValidationInfo);

            _inputTextInput = view.FindViewById<EditText>(Resource.Id.InputTextInput);
            _buttonReadMore = view.FindViewById<Button>(Resource.Id.ButtonReadMore);
            _buttonShowKeyboard = view.FindViewById<Button>(Resource.Id.ButtonShowKeyboard);

            // The callback runs after the label is laid out with the text set below. The listener
            // is removed again in OnDestroyView.
            LabelDescription.ViewTreeObserver.AddOnGlobalLayoutListener(this);

            SetText();
            SetVisibility();

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            LabelDescription.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
        }

        public void OnGlobalLayout()
        {
            CheckDescriptionLength();
        }

        public override void OnStart()
        {
            base.OnStart();

            _buttonReadMore.Click += ButtonReadMore_Click;
            _buttonShowKeyboard.Click += ButtonShowKeyboard_Click;
            _inputTextInput.TextChanged += InputTextInput_TextChanged;
            // Editor actions are handled here, unlike in NumericQuantityStepFragment. Only
            // ImeAction.Done moves on to the next step.
            _inputTextInput.EditorAction += InputTextInput_Done;
        }

        public override void OnStop()
        {
            base.OnStop();

            _buttonReadMore.Click -= ButtonReadMore_Click;
            _buttonShowKeyboard.Click -= ButtonShowKeyboard_Click;
            _inputTextInput.TextChanged -= InputTextInput_TextChanged;
            _inputTextInput.EditorAction -= InputTextInput_Done;
        }

        private void SetText()
        {
            LabelTitle.Text = ViewModel.Title;
            LabelDescription.Text = ViewModel.Description;
            LabelValidationInfo.Text = ViewModel.ValidationInfoText;

            _buttonReadMore.Text = GenericStrings.FullDescriptionButtonLabel;
            _buttonShowKeyboard.Text = GenericStrings.Keyboard;

            // A null or empty Values array leaves the input blank. Only the first element is used.
            if (ViewModel.Values != null && ViewModel.Values.Length > 0)
            {
                _inputTextInput.SetText(ViewModel.Values[0], true);
            }
        }

        private void SetVisibility()
        {
            // Whitespace-only validation text hides the label completely.
            LabelValidationInfo.Visibility = string.IsNullOrWhiteSpace(ViewModel.ValidationInfoText) ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Occurs when the text is changed.
        /// </summary>
        private void InputTextInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each edit writes through to the view model immediately.
            StepValueChanged();
        }

        private void CheckDescriptionLength()
        {
            var descriptionLabelHeight = LabelDescription.MeasuredHeight;
            var lineHeight = LabelDescription.LineHeight;

            // Example: 300 px of height with 48 px lines gives 6 lines. A zero line height is
            // treated as 1 line so nothing divides by zero.
            var numOfLinesLabelCanContain = lineHeight == 0 ? 1 : descriptionLabelHeight / lineHeight;

            if (LabelDescription.Layout == null)
            {
                LabelDescription.OnPreDraw();
            }

            // MaxLines only decreases across repeated layout passes. A result of 0 leaves it as
            // set in the layout.
            if (numOfLinesLabelCanContain >= 1 && numOfLinesLabelCanContain < LabelDescription.MaxLines)
            {
                LabelDescription.SetMaxLines(numOfLinesLabelCanContain);
            }

            // The read-more button and the first help flag are shown only when the last allowed
            // line (MaxLines - 1) has ellipsized characters.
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

        private void ButtonReadMore_Click(object sender, System.EventArgs e)
        {
            // The raw description is shown, with the title passed as both titles.
            StartActivity(TextDetailActivityNavigation.CreateNavigationIntent(Context, ViewModel.Title, ViewModel.Title, ViewModel.Description));
        }

        private void ButtonShowKeyboard_Click(object sender, System.EventArgs e)
        {
            InJobActivity.OnUserInteraction();
            Activity.ShowKeyboard(_inputTextInput);
        }

        /// <summary>
        /// An event handler, so it returns void while awaiting. Every action other than Done is
        /// ignored.
        /// </summary>
        private async void InputTextInput_Done(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == ImeAction.Done)
            {
                await InputDoneAsync();
            }
        }

        /// <summary>
        /// The value is stored before navigating, so the next step starts after the view model
        /// holds the latest trimmed text. The keyboard is hidden before GoToNextStep is awaited.
        /// </summary>
        private async Task InputDoneAsync()
        {
            StepValueChanged();
            Activity.HideSoftKeyboard();
            await InJobActivity.GoToNextStep();
        }

        /// <summary>
        /// Shared by typing, Done and any other path, so every route stores the value the same way
        /// and counts as user interaction.
        /// </summary>
        private void StepValueChanged()
        {
            InJobActivity.OnUserInteraction();
            ViewModel.TrimAndSetSingularValue(_inputTextInput.Text);
        }
    }
}
