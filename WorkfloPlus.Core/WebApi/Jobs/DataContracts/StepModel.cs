/*
 * Holds either kind of step; the builder checks SingleStep first, then ReportStep.
 */
namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts
{
    public class StepModel
    {
        public SingleStep SingleStep { get; set; }

        public ReportStep ReportStep { get; set; }
    }
}
