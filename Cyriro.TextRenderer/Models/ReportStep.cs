/*
 * A step that groups child entries, with an optional loop iteration.
 */
namespace Cyriro.TextRenderer.Models
{
    public class ReportStep : BaseStep
    {
        public ReportChildStep[] Steps { get; set; }
        public int? LoopIteration { get; set; }
    }
}
