/*
 * Auto-download settings; WorkflowUpdateMode stays Optional unless the payload sets it.
 */
namespace WorkfloPlus.Core.WebApi.Settings.DataContracts
{
    public class AutoDownload
    {
        public int WorkflowUpdateLapsedTime { get; set; }

        public RequirementLevel WorkflowUpdateMode { get; set; } = RequirementLevel.Optional;
    }
}
