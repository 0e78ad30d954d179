/*
 * Declares storage and navigation queries for job instance step models. Basic store, update,
 * lookup and delete come in async form, and several of them also have a synchronous form that
 * takes an optional transaction. The remaining queries find steps within one job instance by step
 * id and step number, including loop iterations. Some of these return a nullable int, so they may
 * come back with no value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.Repositories
{
	/// <summary>
	/// Interface for storing and querying job instance step models
	/// </summary>
	public interface IJobInstanceStepRepository
	{
		Task StoreAsync(JobInstanceStepModel jobInstanceStep);

		Task StoreAllAsync(IList<JobInstanceStepModel> jobInstanceSteps);

		void Store(JobInstanceStepModel jobInstanceStep, IDataStoreTransaction transaction = null);

		Task UpdateAsync(JobInstanceStepModel jobInstanceStep);

		void Update(JobInstanceStepModel jobInstanceStep, IDataStoreTransaction transaction = null);

		Task UpdateAllAsync(IList<JobInstanceStepModel> jobInstanceStepModels);

		Task<IList<JobInstanceStepModel>> GetAllJobInstanceStepsAsync();

		Task<IList<JobInstanceStepModel>> GetAllJobInstanceStepsAsync(Guid jobInstanceId);

		Task<JobInstanceStepModel> GetJobInstanceStepByJobInstanceStepIdAsync(Guid jobInstanceStepId);

		JobInstanceStepModel GetJobInstanceStepByJobInstanceStepId(Guid jobInstanceStepId, IDataStoreTransaction transaction = null);

		Task<IList<JobInstanceStepModel>> GetJobInstanceStepsToCancelAsync(JobInstanceStepModel currentStep);

		Task<JobInstanceStepModel> GetCurrentStep(Guid jobInstanceId);

		Task<JobInstanceStepModel> GetLatestStepAsync(Guid stepId, Guid jobInstanceId, int stepNumber);

		Task<bool> DeleteAllJobInstanceStepsForJobInstanceIdAsync(Guid jobInstanceId);

		bool DeleteAllJobInstanceStepsForJobInstanceId(Guid jobInstanceId, IDataStoreTransaction transaction = null);

		/// <summary>
		/// The result is nullable, so callers must check for null before they use it as an
		/// iteration number.
		/// </summary>
		Task<int?> GetNextLoopIterationAsync(Guid stepId, Guid jobInstanceId, int stepNumber);

        /// <summary>
        /// This is the only query here that takes a nullable loop iteration, alongside the step id,
        /// job instance id and step number.
        /// </summary>
        Task<JobInstanceStepModel> GetLatestLoopAsync(Guid stepId, Guid jobInstanceId, int? loopIteration, int stepNumber);

        Task<JobInstanceStepModel> GetPreviousStepByStepNumberAsync(Guid jobInstanceId, Guid stepId, int stepNumber);

		Task<int?> GetTotalLoopIterationsAsync(Guid stepId, Guid jobInstanceStepId, int stepNumber);

		Task<IList<JobInstanceStepModel>> GetLoopIterationsToUpdateAsync(JobInstanceStepModel jobInstanceStepModel);

		Task<IList<JobInstanceStepModel>> GetLoopIterationsToRecreateAsync(Guid stepId, Guid jobInstanceId, int stepNumber);

		/// <summary>
		/// Like GetJobInstanceStepsToCancelAsync and GetLoopIterationsToUpdateAsync, this takes a
		/// whole step model as its reference point instead of ids.
		/// </summary>
		Task<IList<JobInstanceStepModel>> GetJobInstanceStepsMatchingStepIdAsync(JobInstanceStepModel currentStep);
	}
}
