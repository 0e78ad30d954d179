/*
 * Collects one numeric quantity. It shows the title, the description, validation info (hidden when
 * blank) and an input prefilled with the first stored value, plus read-more and keyboard buttons.
 * Each text change reports user interaction to the host activity and stores the trimmed text
 * through TrimAndSetSingularValue. The description is fitted and the read-more button toggled by
 * the same global layout check as the other step fragments. Unlike NumericStepFragment, no editor
 * action is handled, so pressing Done on the keyboard does not advance the step.
 */
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Realwear.Activities.Navigation;

namespace WorkfloPlus.Realwear.Fragments.ProcedureSteps
{
    public class NumericQuantityStepFragment : BaseStepFragment<NumericQuantityStepViewModel>, ViewTreeObserver.IOnGlobalLayoutListener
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

            // The callback runs on a later layout pass, after SetText has filled the label, so the
            // order relative to SetText does not matter.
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
            // Attached in OnStart, after OnCreateView has prefilled the input. Setting the initial
            // value therefore does not write back to the view model.
            _inputTextInput.TextChanged += InputTextInput_TextChanged;
        }

        public override void OnStop()
        {
            base.OnStop();

            _buttonReadMore.Click -= ButtonReadMore_Click;
            _buttonShowKeyboard.Click -= ButtonShowKeyboard_Click;
            _inputTextInput.TextChanged -= InputTextInput_TextChanged;
        }

        private void SetText()
        {
            LabelTitle.Text = ViewModel.Title;
            LabelDescription.Text = ViewModel.Description;
            LabelValidationInfo.Text = ViewModel.ValidationInfoText;

            _buttonReadMore.Text = GenericStrings.FullDescriptionButtonLabel;
            _buttonShowKeyboard.Text = GenericStrings.Keyboard;

            // A null or empty Values array leaves the input blank. Only the first element is
            // shown.
            if (ViewModel.Values != null && ViewModel.Values.Length > 0)
            {
                _inputTextInput.Text = ViewModel.Values[0];
            }
        }

        private void SetVisibility()
        {
            // Whitespace-only text counts as blank, so the label is removed from the layout rather
            // than shown empty.
            LabelValidationInfo.Visibility = string.IsNullOrWhiteSpace(ViewModel.ValidationInfoText) ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Occurs when the text is changed.
        /// </summary>
        private void InputTextInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every keystroke, so the view model always holds the current trimmed text
            // without needing a separate confirm step.
            InJobActivity.OnUserInteraction();
            ViewModel.TrimAndSetSingularValue(_inputTextInput.Text);
        }

        private void CheckDescriptionLength()
        {
            var descriptionLabelHeight = LabelDescription.MeasuredHeight;
            var lineHeight = LabelDescription.LineHeight;

            // Example: a 250 px label with 40 px lines fits 6 lines, because integer division
            // rounds down. A zero line height counts as 1 line.
            var numOfLinesLabelCanContain = lineHeight == 0 ? 1 : descriptionLabelHeight / lineHeight;

            if (LabelDescription.Layout == null)
            {
                LabelDescription.OnPreDraw();
            }

            // Only lowers MaxLines. A result of 0, from a label shorter than one line, is ignored.
            if (numOfLinesLabelCanContain >= 1 && numOfLinesLabelCanContain < LabelDescription.MaxLines)
            {
                LabelDescription.SetMaxLines(numOfLinesLabelCanContain);
            }

            // The button stays hidden unless the last allowed line is ellipsized.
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
            StartActivity(TextDetailActivityNavigation.CreateNavigationIntent(Context, ViewModel.Title, ViewModel.Title, ViewModel.Description));
        }

        private void ButtonShowKeyboard_Click(object sender, System.EventArgs e)
        {
            // Reports the interaction before the soft keyboard is shown for the input field.
            InJobActivity.OnUserInteraction();
            Activity.ShowKeyboard(_inputTextInput);
        }
    }

}
