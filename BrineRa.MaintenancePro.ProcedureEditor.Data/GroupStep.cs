using System.Collections.Generic;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    /// <summary>
    /// Holds a sub-procedure: one start step, its chain and a terminate step. A report group is
    /// shown as one form; any other group is walked through inline.
    /// </summary>
    public class GroupStep : ProcedureStep
    {
        public bool IsReport { get; set; }
        public bool LoopMode { get; set; }
        public IEnumerable<IProcedureStep> ChildSteps { get; set; } = new List<IProcedureStep>();

        public IEnumerable<string> FlattenAssets()
        {
            return ChildSteps.SelectMany(x => x is BaseStep baseStep ? baseStep.Assets
                : x is GroupStep groupStep ? groupStep.FlattenAssets() : Enumerable.Empty<string>());
        }
    }
}
