/*
 * Holds one step as either a SingleStep or a ReportStep.
 */
namespace Cyriro.TextRenderer.Models
{
    public class HandlebarStepModel
    {
        public SingleStep SingleStep { get; set; }
        public ReportStep ReportStep { get; set; }
    }
}
