using WorkfloPlus.Core.WebApi.Settings.DataContracts;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Team settings downloaded from the server. When HasTeamSettings returns false, these
    /// properties carry no team-specific values.
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>
        /// Determines if the the worker should be presented with a go back reason. 
        /// </summary>
        RequirementLevel GoBackReason { get; }

        /// <summary>
        /// Determines if the the worker should be presented with a check device time warning upon logging in.
        /// </summary>
        bool CheckDeviceTime { get; }

        /// <summary>
        /// The lapsed time in minutes after which the app should automatically sign out / concurrently authenticate, null when not active
        /// </summary>
        int? AutoDeviceSignOut { get; }

        /// <summary>
        /// Determines how the application should present workflow updates to the worker.
        /// </summary>
        RequirementLevel WorkflowUpdateMode { get; }

        /// <summary>
        /// Determines if the application should give the jobinstance a user friendly name.
        /// </summary>
        bool EnableJobNaming { get; }

        /// <summary>
        /// Determines if the worker is able to restart a completed job.
        /// </summary>
        bool DisableJobRestart { get; }

        /// <summary>
        /// Determines if a reason is required when the worker tries to abandon a job.
        /// </summary>
        bool RequiresAbandonReason { get; }

        /// <summary>
        /// Determines if there are any settings available for the team that has logged in.
        /// </summary>
        /// <returns>true if there are settings, false if they did not exist or could not be downloaded.</returns>
        bool HasTeamSettings();

        /// <summary>
        /// The lapsed time in days for which a workflow is allowed to be outdated
        /// </summary>
        int WorkflowUpdateLapsedTime { get; }

        /// <summary>
        /// Determines whether the client should operator in 'intranet' mode.
        /// </summary>
        bool IntranetMode();

        /// <summary>
        /// The name of the remote expert solution that is configured for the team.
        /// </summary>
        string RemoteExpertSolution { get; }


        /// <summary>
        /// Determines what to dynamically replace the word "Operator" with (depending on the remote expert solution)
        /// </summary>
        string RemoteExpertProductName { get; }
    }
}
