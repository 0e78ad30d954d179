using AutoMapper;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Job;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WorkfloPlus.Core.Repositories.TableModels;

namespace WorkfloPlus.Core.Repositories
{
	/// <summary>
	/// Job repository.
	/// </summary>
	public class JobRepository : IJobRepository
	{
		private readonly IDataStoreAsync _dataStoreAsync;
		private readonly IDataStore _dataStore;
		private readonly IMapper _mapper;

		/// <summary>
		/// Initializes a new instance of the <see cref="JobRepository"/> class.
		/// </summary>
		/// <param name="dataStoreAsync">The data store asynchronous.</param>
		/// <param name="dataStore">The data store.</param>
		/// <param name="mapper">The mapper.</param>
		public JobRepository(IDataStoreAsync dataStoreAsync, IDataStore dataStore, IMapper mapper)
		{
			_dataStoreAsync = dataStoreAsync;
			_dataStore = dataStore;
			_mapper = mapper;
		}

		/// <summary>
		/// Gets all jobs.
		/// </summary>
		/// <returns>All jobs.</returns>
		public async Task<IEnumerable<JobModel>> GetAllJobsAsync()
		{
			var jobTableRecords = await _dataStoreAsync.ReadAsync<JobTableModel>(x => x.IsDeleted == false);

			// Soft-deleted jobs are left out by the query; the version is then looked up one job
			// at a time.
			var jobs = jobTableRecords.Select(record => _mapper.Map<JobModel>(record)).ToList();

			foreach (var job in jobs)
			{
				var jobVersion = await _dataStoreAsync.FindAsync<JobVersionTableModel>(x => x.Id == job.ActiveVersionId);
				// When the active version row is missing, the mapper receives null, and what
				// JobVersionModel becomes depends on the mapping configuration.
				job.JobVersionModel = _mapper.Map<JobVersionModel>(jobVersion);
			}

			return jobs;
		}

		/// <summary>
		/// Gets all jobs.
		/// </summary>
		/// <returns>All jobs.</returns>
		public IEnumerable<JobModel> GetAllJobs(IDataStoreTransaction transaction = null)
		{
			var jobs = _dataStore.Read<JobTableModel>(x => x.IsDeleted == false, transaction).Select(record => _mapper.Map<JobModel>(record)).ToList();

			jobs.ForEach(job =>
			{
				// The same transaction is passed to every read, so the versions are read within
				// the same transaction as the jobs.
				var jobVersion = _dataStore.Find<JobVersionTableModel>(x => x.Id == job.ActiveVersionId, transaction);
				job.JobVersionModel = _mapper.Map<JobVersionModel>(jobVersion);
			});

			return jobs;
		}

		/// <summary>
		/// Gets the existing job model.
		/// </summary>
		/// <param name="jobId">The job identifier.</param>
		/// <param name="versionId">The version identifier.</param>
		/// <returns>The existing job model.</returns>
		public async Task<JobModel> GetJobByJobIdAsync(Guid jobId, Guid? versionId)
		{
			JobModel jobModel = null;
			// Soft-deleted jobs are treated as not found, and null is returned.
			var existingJob = await _dataStoreAsync.FindAsync<JobTableModel>(j => j.Id == jobId && !j.IsDeleted);
			if (existingJob != null)
			{
				jobModel = _mapper.Map<JobModel>(existingJob);
			}

			if (jobModel != null)
			{
				// A null or empty versionId falls back to the job's active version; otherwise the
				// version asked for is loaded even if it is not the active one.
				var jobVersion = versionId != null && versionId != Guid.Empty
					? await _dataStoreAsync.FindAsync<JobVersionTableModel>(x => x.Id == versionId.Value)
					: await _dataStoreAsync.FindAsync<JobVersionTableModel>(x => x.Id == existingJob.ActiveVersionId);
				if (jobVersion != null)
				{
					jobModel.JobVersionModel = _mapper.Map<JobVersionModel>(jobVersion);
				}
			}

			return jobModel;
		}

		/// <summary>
		/// Stores the job model.
		/// </summary>
		/// <param name="jobModel">The job model.</param>
		public async Task StoreAsync(JobModel jobModel)
		{
			var jobTableModel = _mapper.Map<JobTableModel>(jobModel);
			var jobVersionTableModel = _mapper.Map<JobVersionTableModel>(jobModel.JobVersionModel);

			// The job row and its version row are written as two separate calls with no shared
			// transaction, so a failure between them can leave only the job written.
			await _dataStoreAsync.InsertOrUpdateAsync(jobTableModel);
			await _dataStoreAsync.InsertOrUpdateAsync(jobVersionTableModel);
		}

		/// <summary>
		/// Stores the job model.
		/// </summary>
		/// <param name="jobModel">The job model.</param>
		public void Store(JobModel jobModel, IDataStoreTransaction transaction = null)
		{
			var jobTableModel = _mapper.Map<JobTableModel>(jobModel);
			var jobVersionTableModel = _mapper.Map<JobVersionTableModel>(jobModel.JobVersionModel);

			_dataStore.InsertOrUpdate(jobTableModel, transaction);
			// Both writes go through the caller's transaction when one is passed, which lets the
			// job and its version be committed together.
			_dataStore.InsertOrUpdate(jobVersionTableModel, transaction);
		}

		/// <summary>
		/// Soft deletes the job model.
		/// </summary>
		/// <param name="jobModel">The job model.</param>
		/// <returns></returns>
		public async Task DeleteJobAsync(JobModel jobModel)
		{
			var jobTableModel = _mapper.Map<JobTableModel>(jobModel);
			// This is a soft delete: the row is kept with IsDeleted set, so version rows stay in
			// place and the read methods above hide the job.
			jobTableModel.IsDeleted = true;

			// The row is rebuilt from the model, so every mapped column is overwritten with the
			// model's values along with the flag.
			await _dataStoreAsync.InsertOrUpdateAsync(jobTableModel);
		}

		/// <summary>
		/// Soft deletes the job model.
		/// </summary>
		/// <param name="jobModel">The job model.</param>
		/// <returns></returns>
		public void DeleteJob(JobModel jobModel, IDataStoreTransaction transaction = null)
		{
			var jobTableModel = _mapper.Map<JobTableModel>(jobModel);
			jobTableModel.IsDeleted = true;

			_dataStore.InsertOrUpdate(jobTableModel, transaction);
		}
	}
}
