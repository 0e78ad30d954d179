/*
 * Shows a selection step: title, description, validation text and a text box listing the current
 * values. The show-options button opens a selection list with the view model's bounds, items and
 * values. On an OK result, the chosen strings are joined into the text box and confirmed through
 * the view model. A global layout listener limits the description to the lines that fit and shows
 * read-more only when text is cut off, updating the help commands to match.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.InJob;
using WorkfloPlus.Realwear.Activities.Navigation;

namespace WorkfloPlus.Realwear.Fragments.ProcedureSteps
{
    public class SelectionStepFragment : BaseStepFragment<Core.ViewModels.ProcedureSteps.SelectionStepViewModel>, ViewTreeObserver.IOnGlobalLayoutListener
    {
        /// <summary>
        /// Identifies this fragment's selection-list result in OnActivityResult.
        /// </summary>
        private const int SelectionRequestCode = 9010;

        private Button _buttonReadMore;
        private Button _buttonShowOptions;
        private EditText _inputTextInput;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var root = inflater.Inflate(Resource.Layout.fragment_step_selection, container, false);
            LabelTitle = root.FindViewById<TextView>(Resource.Id.label_step_title);
            LabelDescription = root.FindViewById<TextView>(Resource.Id.label_step_description);
            LabelValidationInfo = root.FindViewById<TextView>(Resource.Id.label_validation_info);
            _inputTextInput = root.FindViewById<EditText>(Resource.Id.input_text_input);
            _buttonReadMore = root.FindViewById<Button>(Resource.Id.button_read_more);
            _buttonShowOptions = root.FindViewById<Button>(Resource.Id.button_show_options);

            SetText();
            SetVisibility();

            LabelDescription.ViewTreeObserver.AddOnGlobalLayoutListener(this);
            return root;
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
            _buttonShowOptions.Click += ButtonShowOptions_Click;
        }

        public override void OnStop()
        {
            base.OnStop();
            _buttonReadMore.Click -= ButtonReadMore_Click;
            _buttonShowOptions.Click -= ButtonShowOptions_Click;
        }

        private void ButtonShowOptions_Click(object sender, EventArgs e)
        {
            // Bounds, items and current values come from the view model, and the final flag is
            // false where the decision step passes true.
            StartActivityForResult(
                SelectionListActivityNavigation.CreateNavigationIntent(
                    Context,
                    ViewModel.MinSelections,
                    ViewModel.MaxSelections,
                    ViewModel.SelectionItemList,
                    ViewModel.Values,
                    false),
                SelectionRequestCode);
        }

        private void ButtonReadMore_Click(object sender, EventArgs e)
        {
            StartActivity(
                TextDetailActivityNavigation.CreateNavigationIntent(
                    Context,
                    ViewModel.Title,
                    ViewModel.Title,
                    ViewModel.Description));
        }

        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // The returned strings are shown comma-separated, e.g. "A" and "B" as "A, B", before
            // being confirmed. The extra is read a second time for the view model call.
            if (resultCode == (int)Result.Ok && requestCode == SelectionRequestCode)
            {
                var results = data.GetStringArrayExtra("SelectionResults");
                _inputTextInput.Text = string.Join(", ", results);
                await ViewModel.ItemSelectionConfirmAsync(data.GetStringArrayExtra("SelectionResults"));
            }
        }

        public void OnGlobalLayout()
        {
            CheckDescriptionLength();
        }

        private void CheckDescriptionLength()
        {
            var fullHeight = LabelDescription.MeasuredHeight;
            var lineHeight = LabelDescription.LineHeight;
            // Lines that fit in the measured height, e.g. 210 px at 40 px per line gives 5 by
            // integer division. A zero line height counts as one.
            var visibleLines = lineHeight == 0 ? 1 : fullHeight / lineHeight;

            if (LabelDescription.Layout == null)
                LabelDescription.OnPreDraw();

            // The limit only ever shrinks: with 5 fitting lines and a max of 8 it becomes 5, while
            // a max of 3 stays 3.
            if (visibleLines >= 1 && visibleLines < LabelDescription.MaxLines)
                LabelDescription.SetMaxLines(visibleLines);

            // if the text has less lines than the max, the last one being shorter means no ellipsis
            // but for multiple lines texts there will be ellipsis on the last line
            if (LabelDescription.Layout.LineCount < LabelDescription.MaxLines ||
                LabelDescription.Layout.GetEllipsisCount(LabelDescription.MaxLines - 1) == 0)
            {
                // Read-more is removed from layout here, as Gone, and the first help flag is off.
                // In the other branch it shows and that flag is on, with the seventh flag set in
                // both.
                _buttonReadMore.Visibility = ViewStates.Gone;
                InJobActivity.SetHelp(false, false, false, false, false, false, true, false, false);
            }
            else
            {
                _buttonReadMore.Visibility = ViewStates.Visible;
                InJobActivity.SetHelp(true, false, false, false, false, false, true, false, false);
            }
        }

        private void SetText()
        {
            LabelTitle.Text = ViewModel.Title;
            LabelDescription.Text = ViewModel.Description;
            LabelValidationInfo.Text = ViewModel.ValidationInfoText;
            _inputTextInput.Hint = InJob.SayShowOptions;

            // Values are only written when present, so a null or empty array leaves the hint
            // showing.
            if (ViewModel.Values != null && ViewModel.Values.Length != 0) _inputTextInput.Text = string.Join(", ", ViewModel.Values);

            _buttonReadMore.Text = GenericStrings.FullDescriptionButtonLabel;
            _buttonShowOptions.Text = InJob.ShowOptions;
        }

        private void SetVisibility()
        {
            // Blank or whitespace-only validation text hides the label and frees its space.
            LabelValidationInfo.Visibility = string.IsNullOrWhiteSpace(ViewModel.ValidationInfoText) ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
