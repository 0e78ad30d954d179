/*
 * Wraps a procedure-editor decision step as an IDecisionStep and adds nothing of its own, so
 * StepBase renders its description and reads its id, assets and connections.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Decision
{
    using BrineRa.MaintenancePro.ProcedureEditor.Data;
    using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
    using Cyriro.TextRenderer.Data;
    using Cyriro.TextRenderer.Models;

    internal class DecisionStep : StepBase, IDecisionStep
    {
        internal DecisionStep(BrineRa.MaintenancePro.ProcedureEditor.Data.DecisionStep decisionStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery) : base(decisionStep, currentJobModel, collectionDataQuery)
        {
        }
    }
}
