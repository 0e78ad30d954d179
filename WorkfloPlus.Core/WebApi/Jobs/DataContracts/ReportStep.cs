/*
 * A step whose content is a set of child steps, with an optional loop iteration.
 */
namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts
{
    public class ReportStep : BaseStep
    {
        public ReportChildStep[] Steps { get; set; }

        public int? LoopIteration { get; set; }
    }
}
