using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
using Cyriro.Mobile.Models.Approval;
using Cyriro.Mobile.Models.Steps;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.DynamicUrl.DataContracts;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Records step progress within a job instance. Steps are identified by a step id, a step
    /// number and an optional loop iteration, and a looped step can have several instances that
    /// share one step id.
    /// </summary>
    public interface IStepService
    {
        /// <summary>
        /// Starts a step instance for a specified step and job instance
        /// </summary>
        /// <param name="jobInstanceId">The job instance id to which the step instance will start as part of</param>
        /// <param name="stepBase">The step to be executed</param>
        /// <param name="stepNumber">The step position within the workflow file (e.g. 0 = first step, 1 = second step etc)</param>
        /// <returns></returns>
        Task<JobInstanceStepModel> StartAsync(Guid jobInstanceId, IStepBase stepBase, int stepNumber, Guid? previousJobInstanceStepId = null);

        /// <summary>
        /// Updates the values captured for the step after execution
        /// </summary>
        /// <param name="jobInstanceStepId">The JobInstanceStepId to be updated</param>
        /// <param name="values">The values captured from the Step</param>
        /// <param name="valueResourceIds">Any resources acquired from the steps execution (Pictures, Wav files etc)</param>
        /// <param name="notes">Any note associated with the step instance (pretty much only used on a Note Entry step)</param>
        /// <param name="approvalId"></param>
        /// <param name="approvalStatus"></param>
        /// <returns></returns>
        Task UpdateValuesAsync(Guid jobInstanceStepId, string[] values, string[] valueResourceIds, string notes, Guid? approvalId, ApprovalStatus? approvalStatus, IDictionary<string, string> metadata);

        /// <summary>
        /// Completes a step
        /// </summary>
        /// <param name="jobInstanceStepId">The JobInstanceStepId to be completed</param>
        /// <returns></returns>
        Task CompleteAsync(Guid jobInstanceStepId);

        /// <summary>
        /// Cancels the steps that follow the given step and returns their ids.
        /// </summary>
        Task<IList<Guid>> CancelForwardStepsAsync(Guid jobInstanceStepId);

        /// <summary>
        /// Reads one step instance by its id.
        /// </summary>
        Task<JobInstanceStepModel> GetStepAsync(Guid jobInstanceStepId);
        /// <summary>
        /// Returns the step the job instance is currently on.
        /// </summary>
        Task<JobInstanceStepModel> GetCurrentStepAsync(Guid jobInstanceId);
        /// <summary>
        /// Returns the completed steps of a job instance.
        /// </summary>
        Task<IList<JobInstanceStepModel>> GetCompletedStepsAsync(Guid jobInstanceId);
        /// <summary>
        /// Returns the cancelled steps of a job instance.
        /// </summary>
        Task<IList<JobInstanceStepModel>> GetCancelledStepsAsync(Guid jobInstanceId);
        /// <summary>
        /// Resumes a paused step.
        /// </summary>
        Task ResumeStepAsync(Guid jobInstanceStepId);
        /// <summary>
        /// Pauses a step.
        /// </summary>
        Task PauseStepAsync(Guid jobInstanceStepId);
        /// <summary>
        /// Returns the step before the given one.
        /// </summary>
        Task<JobInstanceStepModel> GetPreviousStepAsync(Guid jobInstanceStepId);
        /// <summary>
        /// Returns the most recent instance of a step at the given position.
        /// </summary>
        Task<JobInstanceStepModel> GetLatestStepAsync(Guid stepId, Guid jobInstanceId, int stepNumber);
        /// <summary>
        /// A null loopIteration is allowed.
        /// </summary>
        Task<JobInstanceStepModel> GetLatestLoopAsync(Guid stepId, Guid jobInstanceId, int? loopIteration, int stepNumber);
        /// <summary>
        /// Inserts child steps that are new and updates those that already exist.
        /// </summary>
        Task InsertOrUpdateChildStepDataAsync(IList<ChildStepModel> childStepModels);
        /// <summary>
        /// Returns the child steps of a step instance.
        /// </summary>
        Task<IList<ChildStepModel>> GetChildStepsAsync(Guid jobInstanceStepId);
        /// <summary>
        /// Returns null when there is no loop.
        /// </summary>
        Task<int?> GetTotalLoopIterationsAsync(Guid jobInstanceStepId);
        /// <summary>
        /// Returns a nullable int, which callers should check for null.
        /// </summary>
        Task<int?> CancelLoopStepAsync(Guid jobInstanceStepId, Guid nextStepId);
        /// <summary>
        /// Recreates cancelled loop steps that come after the given previous step.
        /// </summary>
        Task<JobInstanceStepModel> CheckForCancelledLoopStepsAndRecreateAsync(Guid stepId, Guid jobInstanceId, int stepNumber, Guid previousJobInstanceStepId);
        /// <summary>
        /// Joins the values from every instance of the same step into one string.
        /// </summary>
        Task<string> GetValuesFromAllStepsWithStepIdAsync(JobInstanceStepModel jobInstanceStepModel);
        /// <summary>
        /// Calls the web API to resolve a dynamic URL.
        /// </summary>
        Task<GetApiResult<DynamicUrlResult>> GetDynamicUrlResultsAsync(string dynamicUrl, System.Threading.CancellationToken cancellationToken);
    }
}
