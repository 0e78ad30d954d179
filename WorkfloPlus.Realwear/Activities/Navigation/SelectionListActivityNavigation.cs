/*
 * Carries the setup of SelectionListActivity in one intent: the bounds on how many items may be
 * picked, all item texts, the texts already picked, and whether the list is a decision. When
 * reading, any missing extra falls back to zero bounds, empty arrays or false. The result intent
 * carries only the picked texts.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace WorkfloPlus.Realwear.Activities.Navigation
{
    /// <summary>
    /// Builds and reads the intent of the full option list of a selection or decision step; the
    /// list answers with the picked texts under SelectionResults.
    /// </summary>
    public static class SelectionListActivityNavigation
    {
        /// <summary>
        /// Public so the receiver of the result can read the picked texts under this key.
        /// </summary>
        public const string SelectionResults = "SelectionResults";
        private const string ExtraMinSelections = "MinSelections";
        private const string ExtraMaxSelections = "MaxSelections";
        private const string ExtraItems = "Items";
        private const string ExtraSelectedItems = "SelectedItems";
        private const string ExtraIsDecision = "IsDecision";

        /// <summary>
        /// isDecision: one pick is the answer (the list confirms on select).
        /// </summary>
        public static Intent CreateNavigationIntent(Context packageContext, int minSelections, int maxSelections,
            IList<string> items, IList<string> selectedItems, bool isDecision)
        {
            var intent = new Intent(packageContext, typeof(SelectionListActivity));
            intent.PutExtra(ExtraMinSelections, minSelections);
            intent.PutExtra(ExtraMaxSelections, maxSelections);
            // Both lists travel as string arrays, and null becomes an empty array so the reading
            // side always finds the extra.
            intent.PutExtra(ExtraItems, items?.ToArray() ?? new string[0]);
            intent.PutExtra(ExtraSelectedItems, selectedItems?.ToArray() ?? new string[0]);
            intent.PutExtra(ExtraIsDecision, isDecision);
            return intent;
        }

        public static void ExtractParametersFromNavigationIntent(Intent intent, out int minSelections, out int maxSelections,
            out IList<string> items, out IList<string> selectedItems, out bool isDecision)
        {
            // Missing bounds read as 0.
            minSelections = intent.GetIntExtra(ExtraMinSelections, 0);
            maxSelections = intent.GetIntExtra(ExtraMaxSelections, 0);
            items = intent.GetStringArrayExtra(ExtraItems) ?? new string[0];
            selectedItems = intent.GetStringArrayExtra(ExtraSelectedItems) ?? new string[0];
            isDecision = intent.GetBooleanExtra(ExtraIsDecision, false);
        }

        public static Intent CreateResultIntent(IEnumerable<string> selectedItems)
        {
            // An empty selection gives an empty array; selectedItems must not be null, because
            // ToArray is called on it.
            return new Intent().PutExtra(SelectionResults, selectedItems.ToArray());
        }
    }
}
