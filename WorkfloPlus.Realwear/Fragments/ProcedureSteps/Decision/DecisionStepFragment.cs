/*
 * Shows a decision step: title, description and a grid of options from the view model's connection
 * list, trimmed with a more-options entry when there are too many. SetLayout builds the option
 * list and the DecisionAdapter, with this fragment as the adapter's handler. For more options it
 * opens a full selection screen, and that screen's first result goes to the view model. A global
 * layout listener, added in OnCreateView and removed in OnDestroyView, checks whether the
 * description is cut off and sets read-more and the help commands.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.InJob;
using WorkfloPlus.Core.MessageTypes;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Realwear.Activities.Navigation;

namespace WorkfloPlus.Realwear.Fragments.ProcedureSteps.Decision
{
    public class DecisionStepFragment : BaseStepFragment<DecisionStepViewModel>, ViewTreeObserver.IOnGlobalLayoutListener, IDecisionHandler
    {
        /// <summary>
        /// Identifies this fragment's selection-screen result in OnActivityResult.
        /// </summary>
        private const int DecisionRequestCode = 9011;
        private Button _buttonReadMore;
        private DecisionAdapter _listAdapter;
        private RecyclerView _decisionList;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var root = inflater.Inflate(Resource.Layout.fragment_step_decision, container, false);
            LabelTitle = root.FindViewById<TextView>(Resource.Id.label_step_title);
            LabelDescription = root.FindViewById<TextView>(Resource.Id.label_step_description);
            _buttonReadMore = root.FindViewById<Button>(Resource.Id.button_read_more);
            _decisionList = root.FindViewById<RecyclerView>(Resource.Id.list_decision);

            SetText();
            SetLayout();
            // Registered on the description so its truncation is checked after each layout pass.
            LabelDescription.ViewTreeObserver.AddOnGlobalLayoutListener(this);
            return root;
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

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            LabelDescription.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
        }

        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Only an OK result for this request code is used, and the first returned string
            // becomes the decision.
            if (resultCode == (int)Result.Ok && requestCode == DecisionRequestCode)
            {
                var results = data.GetStringArrayExtra("SelectionResults");
                await ViewModel.DecisionSelected(results[0]);
            }
        }

        public void OnGlobalLayout()
        {
            CheckDescriptionLength();
        }

        public void ShowMoreOptions()
        {
            // Opens the full option list with both selection bounds set to 1, preselecting the
            // current values.
            StartActivityForResult(
                SelectionListActivityNavigation.CreateNavigationIntent(
                    Context,
                    1,
                    1,
                    ViewModel.ConnectionTypeList,
                    ViewModel.Values,
                    true),
                DecisionRequestCode);
        }

        private async void OnSelectionResult(SelectionListResult selectionListResult)
        {
            var results = selectionListResult.ResultList;
            await ViewModel.DecisionSelected(results[0]);
        }

        private void SetText()
        {
            LabelTitle.Text = ViewModel.Title;
            LabelDescription.Text = ViewModel.Description;
            _buttonReadMore.Text = GenericStrings.FullDescriptionButtonLabel;
        }

        private void SetLayout()
        {
            // Worked cases: 4 options without the asset bar give 2 columns with all 4 shown. 7
            // without it give 5 plus more-options. 5 with the bar give 3 plus more-options. 3 with
            // the bar give 2 columns with all shown.
            var numberOfColumns = 1;
            var options = ViewModel.ConnectionTypeList.ToList();
            var listSize = ViewModel.ConnectionTypeList.Count;

            if (listSize > 3 || (listSize > 2 && IsAssetBarShowing))
                numberOfColumns = 2;

            if (listSize >= 5 && IsAssetBarShowing)
            {
                options = ViewModel.ConnectionTypeList.Take(3).ToList();
                options.Add(InJob.SelectMoreOptions);
            }
            else if (listSize > 6 && !IsAssetBarShowing)
            {
                options = ViewModel.ConnectionTypeList.Take(5).ToList();
                options.Add(InJob.SelectMoreOptions);
            }

            // A saved choice hidden by trimming replaces the first shown option so it can still
            // appear selected. For example, with 7 options and the seventh saved, it takes slot 0.
            if (ViewModel.Values != null && ViewModel.Values.Any() && ViewModel.ConnectionTypeList.Contains(ViewModel.Values[0]) && !options.Contains(ViewModel.Values[0]))
                options[0] = ViewModel.Values[0];

            var layoutManager = new GridLayoutManager(Context, numberOfColumns, GridLayoutManager.Vertical, false);
            _decisionList.SetLayoutManager(layoutManager);
            _decisionList.HasFixedSize = true;

            _listAdapter = new DecisionAdapter(Activity, ViewModel, options, this);
            _decisionList.SetAdapter(_listAdapter);
        }

        private void CheckDescriptionLength()
        {
            var fullHeight = LabelDescription.MeasuredHeight;
            var lineHeight = LabelDescription.LineHeight;
            // Counts lines that fit in the measured height, e.g. 200 px at 40 px per line gives 5,
            // and a zero line height counts as one. The check then tests line index 4, the fifth
            // line.
            var visibleLines = lineHeight == 0 ? 1 : fullHeight / lineHeight;
            var allowedLines = visibleLines > 0 ? visibleLines - 1 : 0;
            // OnPreDraw is called to obtain a Layout when none exists yet, since the ellipsis
            // check reads it.
            if (LabelDescription.Layout == null)
                LabelDescription.OnPreDraw();

            // No ellipsis on that line means the description fits, so read-more is hidden and the
            // first help flag is off; otherwise that flag is on. This method never makes the
            // button visible again.
            if (LabelDescription.Layout.GetEllipsisCount(allowedLines) == 0)
            {
                _buttonReadMore.Visibility = ViewStates.Invisible;
                InJobActivity.SetHelp(false, false, false, true, false, false, false, false, false);
            }
            else
            {
                InJobActivity.SetHelp(true, false, false, true, false, false, false, false, false);
            }
        }

        private void ButtonReadMore_Click(object sender, EventArgs e)
        {
            // Opens the full description in a text detail screen, passing the title for both of
            // its first two values.
            StartActivity(
                TextDetailActivityNavigation.CreateNavigationIntent(
                    Context,
                    ViewModel.Title,
                    ViewModel.Title,
                    ViewModel.Description));
        }
    }
}
