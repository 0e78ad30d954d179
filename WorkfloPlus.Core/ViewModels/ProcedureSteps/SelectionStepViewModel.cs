/*
 * Drives a selection step whose allowed items and limits come from the step definition, writing
 * the chosen values to the base Values array. ItemSelectionConfirmAsync stores the final selection
 * and moves on through the next-step listener, while AddSelection appends a single value. Both are
 * guarded by IsBusy, so a call that arrives while another is running is ignored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Selection;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    public class SelectionStepViewModel : BaseStepViewModel
    {
        private readonly ISelectionInputStep _selectionStep;
        private readonly INextStepListener _nextStepListener;

        public override string AnalyticsStepName => "SelectionStep";

        public IList<string> SelectionItemList => _selectionStep.Items;

        /// <summary>
        /// A missing minimum or limit on the step counts as 1, so a step with neither set requires
        /// exactly one selection.
        /// </summary>
        public int MinSelections => _selectionStep.MinRequiredSelections ?? 1;

        public int MaxSelections => _selectionStep.SelectionLimit ?? 1;

        public bool AllowCustomValue => _selectionStep.AllowCustomValue;

        public SelectionStepViewModel(ISelectionInputStep selectionStep, INextStepListener nextStepListener, JobInstanceStepModel jobInstanceStepModel)
            : base(selectionStep, jobInstanceStepModel)
        {
            _selectionStep = selectionStep;
            _nextStepListener = nextStepListener;
        }

        /// <summary>
        /// IsBusy is reset in finally, so a failed navigation does not leave the step locked
        /// against further input.
        /// </summary>
        public async Task ItemSelectionConfirmAsync(string[] selectedItems)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                Values = selectedItems;

                await _nextStepListener.GoToNextStepWhenNotInFormAsync(false);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Appends to the existing values rather than replacing them, so earlier selections stay in
        /// their order.
        /// </summary>
        public void AddSelection(string selection)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                var newFinalValue = Values.ToList();
                newFinalValue.Add(selection);
                Values = newFinalValue.ToArray();
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
