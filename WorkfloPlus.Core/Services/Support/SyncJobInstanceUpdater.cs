/*
 * Applies a job instance received from the server to the local store, and removes job instances
 * along with their dependent rows. Each async method opens a store transaction, wraps its
 * connection in a DataStoreTransaction and calls the matching synchronous method. Callers can also
 * call those synchronous methods directly to join a wider transaction. UpdateJobInstance builds
 * local models from the server JobModel, then inserts the job instance or reconciles it by
 * comparing last-updated dates. It then passes every built step to the step updater under the same
 * transaction. DeleteJobInstance removes the instance and all steps, child steps and resources
 * keyed by its JobInstanceId.
 */
using System;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.Repositories;
using JobModel = WorkfloPlus.Core.WebApi.Jobs.DataContracts.JobModel;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts.ClientModelBuilders;

namespace WorkfloPlus.Core.Services.Support
{
    public class SyncJobInstanceUpdater : ISyncJobInstanceUpdater
    {
        private readonly IJobInstanceRepository _jobInstanceRepository;
        private readonly IJobInstanceStepRepository _jobInstanceStepRepository;
        private readonly IChildStepRepository _childStepRepository;
        private readonly IJobInstanceModelBuilder _jobInstanceModelBuilder;
        private readonly IResourceRepository _resourceRepository;
        private readonly IDataStoreAsync _dataStoreAsync;
        private readonly ISyncJobInstanceStepUpdater _syncJobInstanceStepUpdater;
        private readonly ILogger _logger;

        public SyncJobInstanceUpdater(
            IJobInstanceRepository jobInstanceRepository, 
            IJobInstanceStepRepository jobInstanceStepRepository, 
            IChildStepRepository childStepRepository, 
            IJobInstanceModelBuilder jobInstanceModelBuilder,
            IResourceRepository resourceRepository,
            IDataStoreAsync dataStoreAsync,
            ISyncJobInstanceStepUpdater syncJobInstanceStepUpdater,
            ILogger logger)
        {
            _jobInstanceRepository = jobInstanceRepository;
            _jobInstanceStepRepository = jobInstanceStepRepository;
            _childStepRepository = childStepRepository;
            _jobInstanceModelBuilder = jobInstanceModelBuilder;
            _resourceRepository = resourceRepository;
            _dataStoreAsync = dataStoreAsync;
            _syncJobInstanceStepUpdater = syncJobInstanceStepUpdater;
            _logger = logger;
        }

        public async Task UpdateJobInstanceAsync(JobModel jobModel)
        {
            // All writes made by UpdateJobInstance go through the one connection this callback
            // receives.
            await _dataStoreAsync.RunInTransactionAsync(connection =>
            {
                var transaction = new DataStoreTransaction()
                {
                    SQLiteConnection = connection
                };
                UpdateJobInstance(jobModel, transaction);
            });
        }

        public void UpdateJobInstance(JobModel jobModel, IDataStoreTransaction transaction)
        {
            // One call yields the job instance model plus its main step, sibling steps and child
            // steps. Any of the step outputs may be null, and a null one is skipped below.
            var jobInstanceModel = _jobInstanceModelBuilder.BuildJobInstanceModel(jobModel, out var jobInstanceStepModel,
                out var siblingSteps, out var childSteps);
            
            // The lookup uses the JobInstanceId of the built model. A null result means the
            // instance is new to this device.
            var currentJobInstance = _jobInstanceRepository.GetJobInstanceByJobInstanceId(jobInstanceModel.JobInstanceId, transaction);
            
            if (currentJobInstance != null)
            {
                // A local instance with no server id yet receives the server's id and is saved at
                // once. This happens apart from the date comparison below, so the link is kept
                // even when the rest of the server data is older.
                if (string.IsNullOrEmpty(currentJobInstance.ServerJobInstanceId))
                {
                    _logger.Info($"Setting ServerJobInstanceId=[{jobInstanceModel.ServerJobInstanceId}] on JobInstanceId=[{currentJobInstance.JobInstanceId}] JobName=[{currentJobInstance.Name}]");
                    currentJobInstance.ServerJobInstanceId = jobInstanceModel.ServerJobInstanceId;
                    _jobInstanceRepository.Update(currentJobInstance, transaction);
                }
                
                // The server model replaces the local record only when it is strictly newer. Equal
                // dates fall through both branches with no write and no log.
                if (currentJobInstance.LastUpdatedDate < jobInstanceModel.LastUpdatedDate)
                {
                    _logger.Info($"Updating JobInstanceId=[{currentJobInstance.JobInstanceId}] JobName=[{currentJobInstance.Name}] - Server last updated date is greater than local");
                    _jobInstanceRepository.Update(jobInstanceModel, transaction);
                }
                else if (currentJobInstance.LastUpdatedDate > jobInstanceModel.LastUpdatedDate)
                {
                    // Local changes newer than the server's are kept as they are, and the steps
                    // below are still passed on.
                    _logger.Info($"Skipping update of JobInstanceId=[{currentJobInstance.JobInstanceId}] JobName=[{currentJobInstance.Name}] - Local last updated date is greater than server");
                }
            }
            else
            {
                _logger.Info($"Adding JobInstanceId=[{jobInstanceModel.JobInstanceId}] JobName=[{jobInstanceModel.Name}] ServerJobInstanceId=[{jobInstanceModel.ServerJobInstanceId}] - Does not exist locally");
                // No local row exists, so the server model is stored as a new record.
                _jobInstanceRepository.Store(jobInstanceModel, transaction);
            }

            // Steps are gathered in the order main, siblings, children. They are handed on
            // whatever happened to the job instance, so the step updater decides for each step on
            // its own.
            var steps = new System.Collections.Generic.List<JobInstanceStepModel>();
            
            if (jobInstanceStepModel != null)
            {
                steps.Add(jobInstanceStepModel);
            }
            
            if (siblingSteps != null)
            {
                steps.AddRange(siblingSteps);
            }
            
            if (childSteps != null)
            {
                steps.AddRange(childSteps);
            }

            foreach (var step in steps)
            {
                _syncJobInstanceStepUpdater.UpdateJobInstanceStep(step, transaction);
            }
        }

        public async Task DeleteJobInstanceAsync(JobInstanceModel jobInstanceModel)
        {
            await _dataStoreAsync.RunInTransactionAsync(connection =>
            {
                var transaction = new DataStoreTransaction()
                {
                    SQLiteConnection = connection
                };
                DeleteJobInstance(jobInstanceModel, transaction);
            });
        }

        public void DeleteJobInstance(JobInstanceModel jobInstanceModel, IDataStoreTransaction transaction)
        {
            _logger.Info($"Deleting JobInstance, Steps and Resources for JobInstanceId=[{jobInstanceModel.JobInstanceId}] JobName=[{jobInstanceModel.Name}]");
            // Deletes run in this order: instance, steps, child steps, resources. All are keyed by
            // JobInstanceId and run within the caller's transaction.
            _jobInstanceRepository.Delete(jobInstanceModel, transaction);
            _jobInstanceStepRepository.DeleteAllJobInstanceStepsForJobInstanceId(jobInstanceModel.JobInstanceId, transaction);
            _childStepRepository.DeleteAllChildStepsForJobInstanceId(jobInstanceModel.JobInstanceId, transaction);
            _resourceRepository.DeleteAllResourcesForJobInstanceId(jobInstanceModel.JobInstanceId, transaction);
        }
    }
}
