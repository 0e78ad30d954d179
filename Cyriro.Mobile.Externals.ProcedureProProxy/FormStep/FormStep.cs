/*
 * Adapts a procedure-editor group step into an IFormStep that carries its already-built child
 * steps and whether the group runs in loop mode.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.FormStep
{
    using System.Collections.Generic;
    using System.Linq;

    using BrineRa.MaintenancePro.ProcedureEditor.Data;
    using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
    using Cyriro.TextRenderer.Data;
    using Cyriro.TextRenderer.Models;

    internal class FormStep : StepBase, IFormStep
    {
        public bool IsLoopStep { get; }

        public IEnumerable<IStepBase> ChildSteps { get; }

        internal FormStep(GroupStep internalGroupStep, IEnumerable<IStepBase> childSteps, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery) : base(internalGroupStep, currentJobModel, collectionDataQuery)
        {
            // Where is deferred, so null children are skipped each time ChildSteps is enumerated,
            // not once here.
            this.ChildSteps = childSteps.Where(x => x != null);
            IsLoopStep = internalGroupStep.LoopMode;
        }
    }
}
