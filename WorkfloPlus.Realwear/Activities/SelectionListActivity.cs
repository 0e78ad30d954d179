using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Realwear.Activities.Navigation;
using SelectionListStrings = WorkfloPlus.Core.LocalizationStrings.SelectionList.SelectionList;

namespace WorkfloPlus.Realwear.Activities
{
    /// <summary>
    /// The full option list of a selection or decision step. Rows are ticked between the minimum
    /// and maximum counts and "Confirm" answers with them; a decision answers with its one pick.
    /// The answer is the result extra SelectionResults.
    /// </summary>
    [Activity(Theme = "@style/AppTheme")]
    public class SelectionListActivity : BaseListActivity<SelectionListViewModel>, INavigator, IHostCapability
    {
        protected override int ItemCount => ViewModel.Items.Count;

        protected override string GetItemText(int index) => ViewModel.Items[index];

        protected override bool IsItemSelected(int index) => ViewModel.IsSelected(index);

        protected override void OnItemSelected(int index)
        {
            ViewModel.ItemSelected(index);
            RefreshList();
        }

        protected override void OnActionClicked() => ViewModel.ConfirmSelection();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel.RegisterHostCapability(this);
            ViewModel.TrackViewStartEvent();
            SelectionListActivityNavigation.ExtractParametersFromNavigationIntent(Intent, out var minSelections, out var maxSelections,
                out var items, out var selectedItems, out var isDecision);
            ViewModel.Initialize(minSelections, maxSelections, items, selectedItems, isDecision);

            SetTitle(SelectionListStrings.Title);
            ButtonAction.Text = GenericStrings.Confirm;
            ButtonAction.Visibility = ViewModel.ConfirmOnSelect ? ViewStates.Gone : ViewStates.Visible;
            ButtonAction.Enabled = ViewModel.CanConfirm;
            RefreshList();
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.CanConfirm))
            {
                RunOnUiThread(() => ButtonAction.Enabled = ViewModel.CanConfirm);
            }
        }

        /// <summary>
        /// The view model hands back the picked texts (a string array) when the pick is confirmed.
        /// </summary>
        public void Navigate<TViewModel>(object navigationObject = null) where TViewModel : BaseViewModel
        {
            if (typeof(TViewModel) == typeof(InJobViewModel))
            {
                SetResult(Result.Ok, SelectionListActivityNavigation.CreateResultIntent((IEnumerable<string>)navigationObject));
                Finish();
            }
        }
    }
}
