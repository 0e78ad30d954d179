using WorkfloPlus.Core.WebApi.Settings.DataContracts;

namespace WorkfloPlus.Core.Models
{
    /// <summary>
    /// Names for the team's workflow update setting (ISettingsService.WorkflowUpdateMode).
    /// </summary>
    public static class WorkflowUpdateMode
    {
        /// <summary>
        /// No automatic download of workflow updates; the user downloads them.
        /// </summary>
        public const RequirementLevel Manual = RequirementLevel.None;
    }
}
