/*
 * Shows a fallback screen for a step type that has no dedicated screen: the step type followed by
 * a localized notice, the title and the description. The fragment registers itself as a global
 * layout listener on the description label. On each layout pass it limits the label to the lines
 * that fit its measured height. The read-more button and the first help flag turn on only when the
 * description's last allowed line is ellipsized. The listener is added in OnCreateView and removed
 * in OnDestroyView. The click handler is attached in OnStart and removed in OnStop.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.InJob;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Realwear.Activities.Navigation;

namespace WorkfloPlus.Realwear.Fragments.ProcedureSteps
{
    public class NotImplementedStepFragment : BaseStepFragment<BaseStepViewModel>, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private TextView _labelStepNotImplemented;
        private Button _buttonReadMore;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_not_implemented_step, container, false);

            _labelStepNotImplemented = view.FindViewById<TextView>(Resource.Id.LabelStepNotImplemented);
            LabelTitle = view.FindViewById<TextView>(Resource.Id.LabelTitle);
            LabelDescription = view.FindViewById<TextView>(Resource.Id.LabelDescription);
            _buttonReadMore = view.FindViewById<Button>(Resource.Id.ButtonReadMore);

            SetTexts();

            InJobActivity.SetHelp(false, okayCommand: false, information: false, photo: false, repeatCommand: false);

            // Registered after SetTexts, but the callback only runs on a later layout pass, once
            // the label has been measured with its text.
            LabelDescription.ViewTreeObserver.AddOnGlobalLayoutListener(this);

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Removing the listener stops layout passes from calling back into a fragment whose
            // view is gone. It still needs LabelDescription, which is assigned in OnCreateView.
            LabelDescription.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
        }

        public override void OnStart()
        {
            base.OnStart();
            _buttonReadMore.Click += ButtonReadMore_Click;
        }

        public override void OnStop()
        {
            base.OnStop();

            _buttonReadMore.Click -= ButtonReadMore_Click;
        }

        /// <summary>
        /// Can run on every layout pass of the tree, not once. CheckDescriptionLength must
        /// therefore give the same result when repeated.
        /// </summary>
        public void OnGlobalLayout()
        {
            CheckDescriptionLength();
        }

        private void CheckDescriptionLength()
        {
            var descriptionLabelHeight = LabelDescription.MeasuredHeight;
            var lineHeight = LabelDescription.LineHeight;

            // Integer division rounds down: a 300 px label with 48 px lines fits 6 lines. A line
            // height of zero is treated as 1 line to avoid dividing by zero.
            var numOfLinesLabelCanContain = lineHeight == 0 ? 1 : descriptionLabelHeight / lineHeight;

            // TextView.OnPreDraw builds the Layout when it has not been created yet. The Layout is
            // dereferenced below.
            if (LabelDescription.Layout == null)
            {
                LabelDescription.OnPreDraw();
            }

            // MaxLines is only ever lowered, never raised, so repeated passes converge. With
            // MaxLines 10 and 6 fitting lines, it becomes 6. A label shorter than one line (0)
            // leaves MaxLines unchanged.
            if (numOfLinesLabelCanContain >= 1 && numOfLinesLabelCanContain < LabelDescription.MaxLines)
            {
                LabelDescription.SetMaxLines(numOfLinesLabelCanContain);
            }

            // The button is hidden when the text has fewer lines than allowed, or when the last
            // allowed line (index MaxLines - 1) has no ellipsized characters. For example, 6
            // lines, MaxLines 6 and no ellipsis means the whole text is visible.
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
            // Passes the raw description; InstructionStepFragment passes HTML instead. The title
            // is supplied for both title arguments.
            StartActivity(TextDetailActivityNavigation.CreateNavigationIntent(Context, ViewModel.Title, ViewModel.Title, ViewModel.Description));
        }

        private void SetTexts()
        {
            _labelStepNotImplemented.Text = ViewModel.StepType + " " + InJob.StepNotImplementedText;
            LabelTitle.Text = ViewModel.Title;
            LabelDescription.Text = ViewModel.Description;
            _buttonReadMore.Text = GenericStrings.FullDescriptionButtonLabel;
        }
    }
}
