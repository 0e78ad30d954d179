/*
 * Drives a checklist step by reading the items already checked from the step's metadata, where
 * they are kept as one comma-separated string, and deriving progress and completeness from them.
 * Selecting an item stores it as the step's only value and asks the next-step listener to advance
 * with true. Confirming completion stores an empty value array and advances with false. Both
 * actions return at once while IsBusy is set, so a second tap during an awaited navigation is
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Checklist;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    public class ChecklistStepViewModel : BaseStepViewModel
    {
        public const int AllowRepeatChecklistItemsId = 1;
        public const int ErrorGettingSelectedItemId = 2;
        public const string KeyChecklistChecks = "ChecklistChecks";

        private readonly IChecklistInputStep _checklistStep;
        private readonly INextStepListener _nextStepListener;
        private readonly JobInstanceStepModel _jobInstanceStepModel;

        public override string AnalyticsStepName => "ChecklistStep";

        public IList<string> ChecklistItems => _checklistStep.Items;

        public IList<string> ChecklistCheckedItems => GetChecklistChecks();

        /// <summary>
        /// Distinct makes an item checked more than once count once; metadata "A,B,A" gives a count
        /// of 2.
        /// </summary>
        public int ChecklistCheckCount => ChecklistCheckedItems.Distinct().Count();

        /// <summary>
        /// Compares counts only: with three items and distinct checks "A,B,C" the step is complete.
        /// </summary>
        public bool ChecklistComplete => ChecklistItems.Count == ChecklistCheckedItems.Distinct().Count();

        public ChecklistStepViewModel(IChecklistInputStep checklistStep, INextStepListener nextStepListener, JobInstanceStepModel jobInstanceStepModel)
            : base(checklistStep, jobInstanceStepModel)
        {
            this._checklistStep = checklistStep;
            this._nextStepListener = nextStepListener;
            this._jobInstanceStepModel = jobInstanceStepModel;
        }

        public async Task ItemSelectionConfirmAsync(string selectedItem, bool checkDuplicate = true)
        {
            if (IsBusy)
                return;

            if (string.IsNullOrEmpty(selectedItem))
            {
                InvokeShowAlert(ErrorGettingSelectedItemId);
                return;
            }

            // Passing checkDuplicate as false lets an item that is already checked be selected
            // again.
            if (checkDuplicate && ChecklistCheckedItems.Contains(selectedItem))
            {
                InvokeShowAlert(AllowRepeatChecklistItemsId);
                return;
            }

            try
            {
                IsBusy = true;

                Values = new[] { selectedItem };

                await this._nextStepListener.GoToNextStepWhenNotInFormAsync(true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task ChecklistCompleteConfirmAsync()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                Values = new string[0];

                await this._nextStepListener.GoToNextStepWhenNotInFormAsync(false);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private IList<string> GetChecklistChecks()
        {
            var checklistChecks = new string[0];
            var checksString = string.Empty;

            // When Metadata is null the call is skipped and checksString stays empty; a missing
            // key sets it to null; IsNullOrEmpty below covers both and yields an empty array.
            _jobInstanceStepModel.Metadata?.TryGetValue(KeyChecklistChecks, out checksString);

            if (!string.IsNullOrEmpty(checksString))
            {
                // The split does not trim, so "A, B" yields "A" and " B".
                checklistChecks = checksString.Split(',');
            }

            return checklistChecks;
        }
    }
}
