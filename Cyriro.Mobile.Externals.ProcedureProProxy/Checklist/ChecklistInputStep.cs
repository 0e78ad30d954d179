/*
 * Adapts an editor input step into a checklist step whose items are the checklist parameter's
 * choices.
 */
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using PpChecklistParameter = BrineRa.MaintenancePro.ProcedureEditor.Data.ChecklistParameter;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;

namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Checklist
{
    public class ChecklistInputStep : StepBase, IChecklistInputStep
    {
        public string[] Items { get; }

        internal ChecklistInputStep(InputStep internalInputStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery) : base(internalInputStep, currentJobModel, collectionDataQuery)
        {
            if (!(internalInputStep.Parameter is PpChecklistParameter checklistParameter)) return;

            // The array reference is assigned, not copied, so the step and the parameter share one
            // array. A non-checklist parameter leaves Items null.
            Items = checklistParameter.Choices;
        }
    }
}
