/*
 * Screen for a checklist step. It inflates the checklist layout, fills a vertical RecyclerView
 * through ChecklistAdapter, and shows a completion counter and a bottom button. Tapping a row goes
 * from the holder through the adapter to the view model's ItemSelectionConfirmAsync, and the
 * button calls ChecklistCompleteConfirmAsync. The fragment registers itself with the view model as
 * a host capability. Through IAlert it can show, by id, a repeat-confirmation dialog or an
 * item-not-found message.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Presentation.Droid.Alerts;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Core.ViewModels.Support;
using InJobStrings = WorkfloPlus.Core.LocalizationStrings.InJob.InJob;
using AndroidXColor = AndroidX.Core.Content.ContextCompat;
using ControlsColor = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Color;
using ControlsDrawable = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Drawable;
using ControlsLayout = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Layout;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps.ChecklistStep
{
    public class ChecklistStepFragment : BaseStepFragment<ChecklistStepViewModel>, IAlert, IHostCapability
    {
        /// <summary>
        /// Ids accepted by ShowAlert; any other id shows nothing.
        /// </summary>
        private const int AlertRepeatableConfirm = 1;
        private const int AlertItemNotFound = 2;

        private RecyclerView _listViewChecklistItems;
        private TextView _labelChecklistCompletionCounter;
        private TextView _labelButtonChecklistCompleteText;
        private FrameLayout _buttonChecklistComplete;
        private ChecklistAdapter _listAdapter;

        public ChecklistStepFragment(ChecklistStepViewModel viewModel) : base(viewModel)
        {
        }

        public void ShowAlert(int id)
        {
            switch (id)
            {
                case AlertRepeatableConfirm:
                    {
                        AlertFactory.GetAlert(
                            Activity,
                            InJobStrings.RepeatChecklistTitle,
                            InJobStrings.RepeatChecklistMessage,
                            GenericStrings.Confirm,
                            GenericStrings.Cancel,
                            null,
                            () =>
                            {
                                // Sends the currently selected item text again, with false instead
                                // of the true a row tap passes; the other callback clears every
                                // selection.
                                ViewModel.ItemSelectionConfirmAsync(_listAdapter.GetSelectedItem(), false);
                            },
                            _listAdapter.DeselectAll,
                            null).Show();
                        break;
                    }
                case AlertItemNotFound:
                    {
                        // Information only, with a single Ok button and no callbacks.
                        AlertFactory.GetAlert(
                            Activity,
                            InJobStrings.ErrorFindingItemTitle,
                            InJobStrings.ErrorFindingItemMessage,
                            GenericStrings.Ok,
                            null,
                            null,
                            null,
                            null,
                            null).Show();
                        break;
                    }
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(ControlsLayout.procedure_step_checklist, container, false);

            _listViewChecklistItems = view.FindViewById<RecyclerView>(Presentation.Controls.Droid.Resource.Id.list_checklist_items);
            _labelChecklistCompletionCounter = view.FindViewById<TextView>(Presentation.Controls.Droid.Resource.Id.label_checklist_completion_counter);
            _buttonChecklistComplete = view.FindViewById<FrameLayout>(Presentation.Controls.Droid.Resource.Id.button_checklist_complete);
            _labelButtonChecklistCompleteText = view.FindViewById<TextView>(Presentation.Controls.Droid.Resource.Id.label_checklist_complete_button_text);
            // Starts as the skip label; SetCompletionCounter switches it to the complete label
            // once the checklist is complete.
            _labelButtonChecklistCompleteText.Text = InJobStrings.SkipStep;

            ViewModel.RegisterHostCapability(this);
            // SetLayout must run first because SetCompletionCounter writes IsComplete on the
            // adapter that SetLayout creates.
            SetLayout();
            SetCompletionCounter();

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Attached here and removed in OnPause, so the button responds only while the fragment
            // is resumed and never holds two handlers.
            _buttonChecklistComplete.Click += _buttonChecklistComplete_Click;
        }

        public override void OnPause()
        {
            base.OnPause();
            _buttonChecklistComplete.Click -= _buttonChecklistComplete_Click;
        }

        protected override void SetColors()
        {
        }

        private void SetCompletionCounter()
        {
            if (ViewModel.ChecklistComplete)
            {
                // Holders read this flag to draw the green completed ticks.
                _listAdapter.IsComplete = ViewModel.ChecklistComplete;
                _labelButtonChecklistCompleteText.Text = InJobStrings.Complete;
                _labelChecklistCompletionCounter.Text = InJobStrings.ChecklistComplete;
                _labelChecklistCompletionCounter.SetTextColor(AndroidXColor.GetColorStateList(InJobActivity, ControlsColor.checklist_complete));
            }
            else
            {
                var checklistItemCount = ViewModel.ChecklistItems.Count;
                // Example: 3 checks across 5 items fills format placeholders 0 and 1 with 3 and 5,
                // shown in the workflow grey.
                _labelChecklistCompletionCounter.Text = string.Format(InJobStrings.ChecklistCompletedItems, ViewModel.ChecklistCheckCount, checklistItemCount);
                _labelChecklistCompletionCounter.SetTextColor(AndroidXColor.GetColorStateList(InJobActivity, ControlsColor.workflow_step_theme_grey));
            }
        }

        private void SetLayout()
        {
            LinearLayoutManager layoutManager = new LinearLayoutManager(Context);
            layoutManager.Orientation = LinearLayoutManager.Vertical;
            _listViewChecklistItems.SetLayoutManager(layoutManager);
            // Tells RecyclerView that changes to the items do not change the size of the list view
            // itself.
            _listViewChecklistItems.HasFixedSize = true;

            // The view model's ItemSelectionConfirmAsync becomes the adapter's next-step callback,
            // so row taps go straight to the view model.
            _listAdapter = new ChecklistAdapter(Activity, ViewModel.ItemSelectionConfirmAsync);
            _listViewChecklistItems.SetAdapter(_listAdapter);

            // View model Values are the selected items, and ChecklistCheckedItems are the checked
            // ones, including repeats that become badge counts.
            _listAdapter.SetItems(ViewModel.ChecklistItems, ViewModel.Values, ViewModel.ChecklistCheckedItems);
        }

        private void _buttonChecklistComplete_Click(object sender, System.EventArgs e)
        {
            ViewModel.ChecklistCompleteConfirmAsync();
        }
    }
}
