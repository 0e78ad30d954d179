/*
 * Shows a step's decision options as a vertical list of buttons and passes a tapped option to the
 * view model. OnCreateViewHolder inflates each row and records its button in a shared list.
 * OnBindViewHolder sets the row's label and highlights it when the label matches the first entry
 * of the view model's Values. ItemClicked resets every recorded button, highlights the tapped one
 * and then awaits DecisionSelected. SetSelectedFromValues reapplies the highlight from Values on
 * demand.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps.DecisionSteps
{
    public class DecisionAdapter : RecyclerView.Adapter
    {
        private readonly Context _context;
        private readonly DecisionStepViewModel _viewModel;

        private IList<string> _decisionList;
        /// <summary>
        /// Holds every button inflated by OnCreateViewHolder, so that a click can reset the look of
        /// each one before highlighting the tapped one.
        /// </summary>
        private IList<Button> _decisionButtonList;

        public override int ItemCount => _decisionList.Count;

        public DecisionAdapter(Context context, DecisionStepViewModel decisionStepViewModel, IList<string> decisionList)
        {
            _context = context;
            _viewModel = decisionStepViewModel;
            _decisionList = decisionList;
            _decisionButtonList = new List<Button>();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var decisionViewHolder = holder as DecisionViewHolder;
            if (decisionViewHolder != null)
            {
                decisionViewHolder.SetButtonName(_decisionList[position]);
                decisionViewHolder.ItemPosition = position;
                // Only the first value counts as the chosen decision. When Values is null or
                // empty, the button keeps whatever look it last had, which matters because
                // RecyclerView reuses rows.
                if (_viewModel.Values != null && _viewModel.Values.Length > 0)
                {
                    // The matching label gets the selected look and every other label gets the
                    // unselected one. For example, Values[0] "Yes" highlights the "Yes" row and
                    // resets a reused row that is now labelled "No".
                    ToggleSelection(decisionViewHolder.ButtonDecisionOption, decisionViewHolder.ButtonDecisionOption.Text.Equals(_viewModel.Values[0]));
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(_context).Inflate(Resource.Layout.selection_item_layout, parent, false);
            var buttonDecision = itemView.FindViewById<Button>(Resource.Id.buttonItemSelection);
            _decisionButtonList.Add(buttonDecision);

            return new DecisionViewHolder(this, itemView);
        }

        public async Task ItemClicked(DecisionViewHolder viewHolder)
        {
            // An empty label is ignored, so no highlight is changed and nothing is sent to the
            // view model.
            if (viewHolder.ButtonDecisionOption.Text != string.Empty)
            {
                foreach (Button decisionOption in _decisionButtonList)
                {
                    ToggleSelection(decisionOption, false);
                }
                ToggleSelection(viewHolder.ButtonDecisionOption, true);
                // The highlight is applied before the view model is told, so the tap shows at once
                // even while DecisionSelected is still running.
                await _viewModel.DecisionSelected(viewHolder.ButtonDecisionOption.Text);
            }
        }

        public void SetSelectedFromValues()
        {
            if (_viewModel.Values == null || _viewModel.Values.Length == 0)
            {
                return;
            }
            // Compares ordinally against the buttons created so far. Unmatched buttons are left as
            // they are, and nothing changes when no button carries the value.
            var selected = _decisionButtonList.FirstOrDefault(x => x.Text.Equals(_viewModel.Values[0], System.StringComparison.Ordinal));

            if (selected != null)
            {
                ToggleSelection(selected, true);
            }
        }

        /// <summary>
        /// Selected means the selected background with loop-colour text. Unselected means the plain
        /// non-loop background with non-loop-colour text.
        /// </summary>
        private void ToggleSelection(Button selectedButton, bool isSelected)
        {
            if (isSelected)
            {
                selectedButton.SetBackgroundResource(Resource.Drawable.selection_button_selected_not_loop_background);
                selectedButton.SetTextColor(ContextCompat.GetColorStateList(_context, Resource.Color.media_step_loop));
            }
            else
            {
                selectedButton.SetBackgroundResource(Resource.Drawable.selection_button_background_not_loop);
                selectedButton.SetTextColor(ContextCompat.GetColorStateList(_context, Resource.Color.media_step_not_loop));
            }
        }
    }
}
