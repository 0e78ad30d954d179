/*
 * Presents a procedure-editor confirm step as an IInstructionStep; it has no inputs or settings of
 * its own, so every exposed value comes from StepBase.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Instruction
{
    using BrineRa.MaintenancePro.ProcedureEditor.Data;
    using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
    using Cyriro.TextRenderer.Data;
    using Cyriro.TextRenderer.Models;

    internal class InstructionStep : StepBase, IInstructionStep
    {
        internal InstructionStep(ConfirmStep confirmStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery) : base(confirmStep, currentJobModel, collectionDataQuery)
        {
        }
    }
}
