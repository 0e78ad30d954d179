/*
 * RecyclerView adapter for checklist rows. It turns the step's item, selected and checked string
 * lists into ChecklistItem objects and binds them to ChecklistViewHolder rows. Holders call back
 * into ItemClickedAsync, which keeps a single selection and then forwards the item text to the
 * callback given at construction. Every holder created is kept in a list so DeselectAll can reset
 * their views directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AndroidViewType = Android.Resource.Id;
using AndroidXColor = AndroidX.Core.Content.ContextCompat;
using ControlsColor = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Color;
using ControlsDrawable = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Drawable;
using ControlsId = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Id;
using ControlsLayout = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Layout;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps.ChecklistStep
{
    public class ChecklistAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Every holder this adapter has created, in creation order; entries are never removed.
        /// </summary>
        private IList<ChecklistViewHolder> _itemViewHolderList;

        private readonly Context _context;
        private readonly Func<string, bool, Task> _nextStep;

        public IList<ChecklistItem> SelectionItemList { get; private set; }
        /// <summary>
        /// Each holder reads this when it draws its check icon and badge.
        /// </summary>
        public bool IsComplete { get; set; }

        public ChecklistAdapter(Context context, Func<string, bool, Task> nextStep)
        {
            _context = context;
            _nextStep = nextStep;
            _itemViewHolderList = new List<ChecklistViewHolder>();
        }

        public override int ItemCount => SelectionItemList.Count();

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (SelectionItemList != null)
            {
                if (holder is ChecklistViewHolder viewHolder)
                {
                    viewHolder.SetItem(SelectionItemList[position]);
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(_context).Inflate(ControlsLayout.checklist_step_item, parent, false);
            var viewHolder = new ChecklistViewHolder(_context, this, itemView);
            _itemViewHolderList.Add(viewHolder);
            return viewHolder;
        }

        public async Task ItemClickedAsync(ChecklistViewHolder viewHolder, ChecklistItem checklistItem)
        {
            // Clears every item before marking this one, so at most one item stays selected;
            // SetItem then redraws the clicked row.
            DeselectAll();
            checklistItem.IsSelected = true;
            viewHolder.SetItem(checklistItem);

            // Passes the item text and true to the step's callback and waits for it to finish.
            await _nextStep.Invoke(checklistItem.ItemText, true);
        }

        public string GetSelectedItem()
        {
            // Returns the text of the first selected item, or null when none is selected.
            foreach (var item in SelectionItemList)
            {
                if (item.IsSelected)
                {
                    return item.ItemText;
                }
            }

            return null;
        }

        public void DeselectAll()
        {
            for (var i = 0; i < SelectionItemList.Count; i++)
            {
                // Only indexes that already have a holder reset a view; the model flag is cleared
                // for every item either way.
                if (_itemViewHolderList.Count > i)
                {
                    _itemViewHolderList[i]?.DeselectItem();
                }

                SelectionItemList[i].IsSelected = false;
            }
        }

        public void SetItems(IList<string> itemList, IList<string> selectedItemList, IList<string> checkedItemList)
        {
            // Materialised to an array so each ChecklistItem is built once and keeps its flags
            // between binds.
            SelectionItemList = itemList.Select(CreateChecklistItem(selectedItemList, checkedItemList)).ToArray();
            NotifyDataSetChanged();
        }

        private Func<string, ChecklistItem> CreateChecklistItem(IList<string> selectedItemList, IList<string> checkedItemList)
        {
            // Example: with checked items A, A and B, item A gets IsChecked true and CheckCounter
            // 2, B gets CheckCounter 1, and an item in neither list gets false and 0.
            return x => new ChecklistItem
            {
                ItemText = x,
                IsSelected = selectedItemList.Contains(x),
                IsChecked = checkedItemList.Contains(x),
                CheckCounter = checkedItemList.Count(c => c == x)
            };
        }
    }
}
