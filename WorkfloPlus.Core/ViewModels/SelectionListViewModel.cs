using System.Collections.Generic;
using System.Linq;
using Cyriro.Mobile.Application.Support.Analytics;
using WorkfloPlus.Core.Controllers;

namespace WorkfloPlus.Core.ViewModels
{
    /// <summary>
    /// The full option list of a selection or decision step. Items are picked by index between the
    /// minimum and maximum counts (a maximum of 0 or less means no limit); a confirmed pick goes
    /// back to the job (navigation to InJobViewModel with the picked texts as a string array, in
    /// list order). With confirmOnSelect (decisions) one pick confirms at once.
    /// </summary>
    public class SelectionListViewModel : BaseViewModel
    {
        private readonly SortedSet<int> _selectedIndexes = new SortedSet<int>();

        public SelectionListViewModel(IAnalytics analytics, IAutoSignoutController autoSignoutController)
            : base(analytics, autoSignoutController)
        {
        }

        public override string AnalyticsScreenName => "SelectionList";

        public IList<string> Items { get; private set; } = new List<string>();

        public int MinSelections { get; private set; }

        public int MaxSelections { get; private set; }

        public bool ConfirmOnSelect { get; private set; }

        public IList<string> SelectedItems => _selectedIndexes.Select(i => Items[i]).ToList();

        public bool CanConfirm => _selectedIndexes.Count >= MinSelections && _selectedIndexes.Count <= MaxSelections;

        public void Initialize(int minSelections, int maxSelections, IList<string> items, IList<string> selectedItems, bool confirmOnSelect)
        {
            Items = items?.ToList() ?? new List<string>();
            MinSelections = minSelections;
            MaxSelections = maxSelections > 0 ? maxSelections : Items.Count;
            ConfirmOnSelect = confirmOnSelect;

            _selectedIndexes.Clear();
            foreach (var selected in selectedItems ?? new List<string>())
            {
                var index = Items.IndexOf(selected);
                if (index >= 0 && _selectedIndexes.Count < MaxSelections)
                    _selectedIndexes.Add(index);
            }
        }

        public bool IsSelected(int index)
        {
            return _selectedIndexes.Contains(index);
        }

        /// <summary>
        /// Toggles the item; with a maximum of one the pick replaces the previous one, otherwise a
        /// pick beyond the maximum is ignored.
        /// </summary>
        public void ItemSelected(int index)
        {
            if (index < 0 || index >= Items.Count)
                return;

            if (ConfirmOnSelect)
            {
                _selectedIndexes.Clear();
                _selectedIndexes.Add(index);
                ConfirmSelection();
                return;
            }

            if (!_selectedIndexes.Remove(index))
            {
                if (MaxSelections == 1)
                    _selectedIndexes.Clear();
                if (_selectedIndexes.Count >= MaxSelections)
                    return;

                _selectedIndexes.Add(index);
            }

            RaisePropertyChanged(nameof(SelectedItems));
            RaisePropertyChanged(nameof(CanConfirm));
        }

        public void ConfirmSelection()
        {
            if (CanConfirm)
                InvokeNavigate<InJobViewModel>(SelectedItems.ToArray());
        }
    }
}
