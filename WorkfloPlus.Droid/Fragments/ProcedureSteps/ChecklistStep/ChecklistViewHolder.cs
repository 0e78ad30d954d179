/*
 * Holds one checklist row's views and draws a ChecklistItem into them. SetItem stores the item and
 * picks the selected or deselected look. Both looks first run SetCheckState, which chooses the
 * tick icon and badge from the item's checked and selected flags and the adapter's IsComplete
 * flag. A tap on the row is passed to the adapter together with this holder and the bound item.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidXColor = AndroidX.Core.Content.ContextCompat;
using ControlsColor = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Color;
using ControlsDrawable = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Drawable;
using ControlsId = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Id;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps.ChecklistStep
{
    public class ChecklistViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Item last bound by SetItem. The click handler and DeselectItem act on it, so both expect
        /// SetItem to have run.
        /// </summary>
        private ChecklistItem _checklistItem;
        private readonly RelativeLayout _layoutChecklistSelectionItem;
        private readonly FrameLayout _layoutChecklistBadge;
        private readonly TextView _labelChecklistItemText;
        private readonly TextView _labelChecklistBadge;
        private readonly ImageView _imageViewChecklistItemCheck;
        private readonly Context _context;
        private readonly ChecklistAdapter _adapter;

        public ChecklistViewHolder(Context context, ChecklistAdapter adapter, View itemView) : base(itemView)
        {
            _context = context;
            _adapter = adapter;
            _layoutChecklistSelectionItem = itemView.FindViewById<RelativeLayout>(ControlsId.layout_checklist_selection_item);
            _labelChecklistItemText = itemView.FindViewById<TextView>(ControlsId.label_checklist_item_text);
            _imageViewChecklistItemCheck = itemView.FindViewById<ImageView>(ControlsId.image_checklist_item_check);
            _layoutChecklistBadge = itemView.FindViewById<FrameLayout>(ControlsId.layout_checklist_badge);
            _labelChecklistBadge = itemView.FindViewById<TextView>(ControlsId.label_checklist_badge);
            // Subscribed once per holder. Because the handler reads _checklistItem, a recycled
            // holder reports whichever item it was bound to last.
            _layoutChecklistSelectionItem.Click += ItemView_Click;
        }

        public void SetItem(ChecklistItem checklistItem)
        {
            _checklistItem = checklistItem;
            _labelChecklistItemText.Text = checklistItem.ItemText;

            if (checklistItem.IsSelected)
            {
                UpdateViewToSelectState();
            }
            else
            {
                UpdateViewToDeselectState();
            }
        }

        public void DeselectItem()
        {
            // Clears the flag on the bound item object, the same instance the adapter keeps in
            // SelectionItemList, then redraws.
            _checklistItem.IsSelected = false;
            UpdateViewToDeselectState();
        }

        /// <summary>
        /// Picks the icon and badge style. Checked rows depend on completion and selection;
        /// unchecked rows depend only on selection.
        /// </summary>
        private void SetCheckState()
        {
            _layoutChecklistBadge.Visibility = ViewStates.Gone;
            if (_checklistItem.IsChecked)
            {
                // Example: a checked, selected row with CheckCounter 3 on an incomplete checklist
                // gets the active tick, the selected badge background and a visible badge reading
                // 3.
                if (_adapter.IsComplete)
                {
                    // A completed checklist shows the green circle tick on every checked row; only
                    // the badge colours follow selection.
                    _imageViewChecklistItemCheck.SetImageResource(ControlsDrawable.ic_tick_check_circle_green);
                    if (_checklistItem.IsSelected)
                    {
                        _labelChecklistBadge.SetBackgroundResource(ControlsDrawable.badge_selected);
                        _labelChecklistBadge.SetTextColor(AndroidXColor.GetColorStateList(_context, ControlsColor.workflow_step_theme_grey));
                    }
                    else
                    {
                        _labelChecklistBadge.SetBackgroundResource(ControlsDrawable.badge);
                        _labelChecklistBadge.SetTextColor(AndroidXColor.GetColorStateList(_context, ControlsColor.loop_step_theme_grey));
                    }
                }
                else if (_checklistItem.IsSelected)
                {
                    _imageViewChecklistItemCheck.SetImageResource(ControlsDrawable.ic_tick_check_active);
                    _labelChecklistBadge.SetBackgroundResource(ControlsDrawable.badge_selected);
                }
                else
                {
                    _imageViewChecklistItemCheck.SetImageResource(ControlsDrawable.ic_tick_check_inactive);
                    _labelChecklistBadge.SetBackgroundResource(ControlsDrawable.badge_on_checked);
                }

                // The badge is shown only for counts above 1. It is hidden at the start of this
                // method, so a recycled holder does not keep a previous item's badge.
                if (_checklistItem.CheckCounter > 1)
                {
                    _layoutChecklistBadge.Visibility = ViewStates.Visible;
                    _labelChecklistBadge.Text = _checklistItem.CheckCounter.ToString();
                }
            }
            else
            {
                // Unchecked rows never show a badge; they use the grey tick when selected and the
                // plain tick otherwise.
                if (_checklistItem.IsSelected)
                {
                    _imageViewChecklistItemCheck.SetImageResource(ControlsDrawable.ic_tick_grey);
                }
                else
                {
                    _imageViewChecklistItemCheck.SetImageResource(ControlsDrawable.ic_tick);
                }
            }
        }

        private void UpdateViewToSelectState()
        {
            // Check state is drawn first; the selected look then sets the active row background
            // and loop-theme grey text.
            SetCheckState();
            _layoutChecklistSelectionItem.SetBackgroundResource(ControlsDrawable.checklist_item_background_active);
            _labelChecklistItemText.SetTextColor(AndroidXColor.GetColorStateList(_context, ControlsColor.loop_step_theme_grey));
        }

        private void UpdateViewToDeselectState()
        {
            // Deselected rows get the plain background and workflow grey text.
            SetCheckState();
            _layoutChecklistSelectionItem.SetBackgroundResource(ControlsDrawable.checklist_item_background);
            _labelChecklistItemText.SetTextColor(AndroidXColor.GetColorStateList(_context, ControlsColor.workflow_step_theme_grey));
        }

        private async void ItemView_Click(object sender, System.EventArgs e)
        {
            // The adapter clears other selections, marks this item and forwards it to the step.
            await _adapter.ItemClickedAsync(this, _checklistItem);
        }
    }
}
