/*
 * Binds decision options into a recycler list and keeps the highlighted row in step with the view
 * model's first stored value. Each created row's index image and button are recorded in two
 * parallel lists at matching positions, and ItemClicked and SetSelectedFromValues use those lists
 * to reset and highlight rows. Clicks arrive from DecisionViewHolder: a real option is highlighted
 * and passed to the view model, while the more-options entry is handed to the decision handler.
 * Index images come from two six-entry tables, normal and selected, keyed by 1-based position.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using WorkfloPlus.Core.LocalizationStrings.InJob;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;

namespace WorkfloPlus.Realwear.Fragments.ProcedureSteps.Decision
{
    public class DecisionAdapter : RecyclerView.Adapter
    {
        private readonly DecisionStepViewModel _viewModel;
        private readonly IList<string> _decisionList;
        private readonly IDecisionHandler _decisionHandler;
        /// <summary>
        /// Parallel to _decisionButtonList: entry n in each comes from the same created row, in
        /// creation order.
        /// </summary>
        private readonly IList<ImageView> _indexImageViewList;
        private readonly IList<Button> _decisionButtonList;
        private readonly Context _context;

        /// <summary>
        /// Keyed 1 to 6, so only zero-based positions 0 to 5 have an image through
        /// GetIndexResourceId.
        /// </summary>
        private readonly Dictionary<int, int> _indexDrawables = new Dictionary<int, int>
        {
            { 1, Resource.Drawable.ic_delegate_stairs_gesture_1 },
            { 2, Resource.Drawable.ic_delegate_stairs_gesture_2 },
            { 3, Resource.Drawable.ic_delegate_stairs_gesture_3 },
            { 4, Resource.Drawable.ic_delegate_stairs_gesture_4 },
            { 5, Resource.Drawable.ic_delegate_stairs_gesture_5 },
            { 6, Resource.Drawable.ic_delegate_stairs_gesture_6 },
        };

        /// <summary>
        /// Selected counterparts of _indexDrawables, using the same 1-to-6 keys.
        /// </summary>
        private readonly Dictionary<int, int> _selectedDrawables = new Dictionary<int, int>
        {
            { 1, Resource.Drawable.ic_delegate_stairs_gesture_1_selected },
            { 2, Resource.Drawable.ic_delegate_stairs_gesture_2_selected },
            { 3, Resource.Drawable.ic_delegate_stairs_gesture_3_selected },
            { 4, Resource.Drawable.ic_delegate_stairs_gesture_4_selected },
            { 5, Resource.Drawable.ic_delegate_stairs_gesture_5_selected },
            { 6, Resource.Drawable.ic_delegate_stairs_gesture_6_selected },
        };

        public DecisionAdapter(Context context, DecisionStepViewModel decisionStepViewModel, IList<string> decisionList, IDecisionHandler decisionHandler)
        {
            _context = context;
            _viewModel = decisionStepViewModel;
            _decisionList = decisionList;
            _decisionHandler = decisionHandler;
            _indexImageViewList = new List<ImageView>();
            _decisionButtonList = new List<Button>();
        }

        public override int ItemCount => _decisionList.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is DecisionViewHolder decisionViewHolder)
            {
                // Sets the option text, then passes the 1-based number to the select-item label,
                // so position 0 is numbered 1.
                decisionViewHolder.SetButtonName(_decisionList[position]);
                decisionViewHolder.SetIndex(position + 1);
                decisionViewHolder.ItemPosition = position;
                decisionViewHolder.ImageIndex.SetImageResource(GetIndexResourceId(position));

                // The more-options entry is given its own colour and background, and its index
                // image is hidden.
                if (decisionViewHolder.ButtonDecisionOption.Text == InJob.SelectMoreOptions)
                {
                    decisionViewHolder.ButtonDecisionOption.SetTextColor(_context.GetColorStateList(Resource.Color.grey_80));
                    decisionViewHolder.ButtonDecisionOption.SetBackgroundResource(Resource.Drawable.desicion_more_options);
                    decisionViewHolder.ImageIndex.Visibility = ViewStates.Invisible;
                }

                // Re-highlights the row whose freshly set text equals the first stored value, so a
                // previously chosen option shows as selected when bound.
                if (_viewModel.Values != null && _viewModel.Values.Length > 0 && decisionViewHolder.ButtonDecisionOption.Text.Equals(_viewModel.Values[0])) ToggleSelection(decisionViewHolder.ImageIndex, decisionViewHolder.ButtonDecisionOption, decisionViewHolder.ItemPosition, true);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(_context)
                .Inflate(Resource.Layout.item_decision, parent, false);

            var imageIndex = view.FindViewById<ImageView>(Resource.Id.image_index);
            var button = view.FindViewById<Button>(Resource.Id.button_decision_option);

            // Rows are recorded only when a holder is created, so these lists hold one entry per
            // holder the recycler makes, not one per item position.
            _indexImageViewList.Add(imageIndex);
            _decisionButtonList.Add(button);

            return new DecisionViewHolder(this, view);
        }

        public async Task ItemClicked(DecisionViewHolder viewHolder)
        {
            // Empty text and the more-options entry are excluded here. For a real option, every
            // other recorded button is reset before this one is highlighted, so only one row
            // appears selected.
            if (viewHolder.ButtonDecisionOption.Text != string.Empty && viewHolder.ButtonDecisionOption.Text != InJob.SelectMoreOptions)
            {
                foreach (var decisionButton in _decisionButtonList.Where(x => x.Text != InJob.SelectMoreOptions))
                {
                    // IndexOf returns the first position of this button reference, which also
                    // locates its image in the parallel list.
                    var buttonIndex = _decisionButtonList.IndexOf(decisionButton);
                    ToggleSelection(_indexImageViewList[buttonIndex], decisionButton, buttonIndex, false);
                }

                ToggleSelection(viewHolder.ImageIndex, viewHolder.ButtonDecisionOption, viewHolder.ItemPosition, true);
                // The view model is told only after the visuals change, with the option's text as
                // the decision.
                await _viewModel.DecisionSelected(viewHolder.ButtonDecisionOption.Text);
            }

            // Checked separately, so the more-options entry opens the full list instead of being
            // selected.
            if (viewHolder.ButtonDecisionOption.Text == InJob.SelectMoreOptions) _decisionHandler.ShowMoreOptions();
        }

        public void SetSelectedFromValues()
        {
            if (_viewModel.Values == null || _viewModel.Values.Length == 0) return;
            // Ordinal match against the first stored value. If no button matches, IndexOf of null
            // gives -1 and nothing is highlighted.
            var decisionButton = _decisionButtonList.FirstOrDefault(x => x.Text.Equals(_viewModel.Values[0], System.StringComparison.Ordinal));
            var buttonIndex = _decisionButtonList.IndexOf(decisionButton);
            if (buttonIndex >= 0) ToggleSelection(_indexImageViewList[buttonIndex], decisionButton, buttonIndex, true);
        }

        /// <summary>
        /// Swaps the index image between the normal and selected tables and sets the button's
        /// colour and background to match. The index is zero-based.
        /// </summary>
        private void ToggleSelection(ImageView imageIndex, Button selectedButton, int index, bool isSelected)
        {
            if (isSelected)
            {
                var indexId = GetIndexResourceId(index, true);
                imageIndex.SetImageResource(indexId);
                selectedButton.SetTextColor(_context.GetColorStateList(Resource.Color.grey_80));
                selectedButton.SetBackgroundResource(Resource.Drawable.desicion_more_options_selected);
            }
            else
            {
                var indexId = GetIndexResourceId(index);
                imageIndex.SetImageResource(indexId);
                selectedButton.SetTextColor(_context.GetColorStateList(Resource.Color.grey_60));
                selectedButton.SetBackgroundResource(Resource.Drawable.desicion_default);
            }
        }

        private int GetIndexResourceId(int index, bool selected = false)
        {
            // Converts the zero-based position to the tables' 1-based key, e.g. 0 becomes 1.
            index++;

            if (selected) return _selectedDrawables[index];

            return _indexDrawables[index];
        }
    }
}
