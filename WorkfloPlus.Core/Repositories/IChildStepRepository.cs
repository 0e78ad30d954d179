/*
 * Declares storage of child step models. Every operation has an async form, and most also have a
 * synchronous form that takes an optional data store transaction, which defaults to null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.Repositories
{
	/// <summary>
	/// Interface for storing and querying child step models
	/// </summary>
	public interface IChildStepRepository
	{
		Task StoreAllAsync(IList<ChildStepModel> childStepModel);

		void StoreAll(IList<ChildStepModel> childStep, IDataStoreTransaction transaction = null);

		Task<IList<ChildStepModel>> GetAllChildStepsAsync();

		Task UpdateAllAsync(IList<ChildStepModel> childStepModels);

		void UpdateAll(IList<ChildStepModel> childSteps, IDataStoreTransaction transaction = null);

		/// <summary>
		/// This overload of the getter above filters by a job instance step id.
		/// </summary>
		Task<IList<ChildStepModel>> GetAllChildStepsAsync(Guid jobInstanceStepId);

		Task<ChildStepModel> GetChildStepByChildStepIdAsync(Guid childStepId);

		ChildStepModel GetChildStepByChildStepId(Guid childStepId, IDataStoreTransaction transaction = null);

		/// <summary>
		/// Deletion goes by job instance id, not by child step id, and success is reported as a
		/// bool.
		/// </summary>
		Task<bool> DeleteAllChildStepsForJobInstanceIdAsync(Guid jobInstanceId);

		bool DeleteAllChildStepsForJobInstanceId(Guid jobInstanceId, IDataStoreTransaction transaction = null);
	}
}
