/*
 * Adapts an editor confirm step into an approval step and copies its approval recipients once, at
 * construction. The constructor is internal, so only code in this assembly can create one.
 */
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;

namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Approval
{
    public class ApprovalStep : StepBase,IApprovalStep
    {
        public string Recipients { get; }

        internal ApprovalStep(ConfirmStep confirmStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery) : base(confirmStep, currentJobModel, collectionDataQuery)
        {
            Recipients = confirmStep.ApprovalRecipients;
        }
    }
}
