/*
 * Downloads the user's workflows and mirrors them into the local job store. Each workflow is
 * upserted through the job updater, and any local job whose JobId matches no downloaded TemplateId
 * is deleted. Subscribers get a JobsUpdatedMessage after a successful update pass.
 * DownloadJobVersion fetches one version of a job, maps it to a JobModel and stores it.
 */
namespace WorkfloPlus.Core.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using AutoMapper;
    using Cyriro.Mobile.Application.Support.Logging;
    using Cyriro.Mobile.Application.Support.Messenger;
    using Cyriro.Mobile.Models.Job;
    using WorkfloPlus.Core.MessageTypes;
    using WorkfloPlus.Core.Services.Support;
    using WorkfloPlus.Core.WebApi;
    using WorkfloPlus.Core.WebApi.Workflows;
    using WorkfloPlus.Core.WebApi.Workflows.DataContracts;
    using WorkfloPlus.Core.Repositories;

    public class SyncJobService : ISyncJobService
    {
        private readonly IWorkflowsApi _workflowsApi;
        private readonly IJobRepository _jobRepository;
        private readonly IMapper _mapper;
        private readonly IEventMessenger _eventMessenger;
        private readonly ILogger _logger;
        private readonly ISyncJobUpdater _syncJobUpdater;

        public SyncJobService(
            IWorkflowsApi workflowsApi,
            IJobRepository jobRepository,
            IMapper mapper,
            IEventMessenger eventMessenger,
            ILogger logger,
            ISyncJobUpdater syncJobUpdater)
        {
            _workflowsApi = workflowsApi;
            _jobRepository = jobRepository;
            _mapper = mapper;
            _eventMessenger = eventMessenger;
            _logger = logger;
            _syncJobUpdater = syncJobUpdater;
        }

        public async Task<GetApiResult<IEnumerable<MyWorkflow>>> Sync(CancellationToken cancellationToken)
        {
            // Unlike the job instance sync, this runs without any scope check.
            _logger.Info($"Beginning workflow sync");

            var apiResult = await _workflowsApi.GetMyWorkflowsAsync(cancellationToken);

            // Checked once before local writes, so a cancellation during the download leaves
            // stored jobs untouched.
            cancellationToken.ThrowIfCancellationRequested();

            // Update workflows
            if (apiResult.WasSuccessful)
            {
                try
                {
                    _logger.Info($"Updating workflows");

                    await UpdateWorkflows(apiResult.Result, cancellationToken);

                    _logger.Info($"Finished updating workflows");

                    // Notify subscribers
                    _eventMessenger.Publish(new JobsUpdatedMessage());
                }
                catch (Exception e)
                {
                    _logger.Error($"Error updating workflows", e);
                    // An exception skips the publish, so subscribers are told only after a full
                    // update pass.
                    throw;
                }

            }
            else
            {
                _logger.Error($"Failed to get workflows from server: {apiResult.Status} {apiResult.Exception?.Message}");
            }

            return apiResult;
        }

        /// <summary>
        /// Stores and publishes only when the call succeeds and returns a workflow. The API result
        /// is returned in every case, and there is no cancellation check after the download.
        /// </summary>
        public async Task<GetApiResult<MyWorkflow>> DownloadJobVersion(JobModel jobModel, Guid versionId,
            CancellationToken cancellationToken)
        {
            // Attempt to download a specific version
            var apiResult = await _workflowsApi.GetMyWorkflowsForVersionAsync(jobModel.JobId, versionId, cancellationToken);
            if (apiResult.WasSuccessful && apiResult.Result != null)
            {
                // Convert to job model
                var newJob = _mapper.Map<JobModel>(apiResult.Result);

                // Store
                await _jobRepository.StoreAsync(newJob);

                // Notify subscribers
                _eventMessenger.Publish(new JobsUpdatedMessage());
            }
                
            return apiResult;
        }

        /// <summary>
        /// Same two-pass shape as the job instance update: upsert each workflow and log any
        /// failure, then delete local jobs that are no longer listed.
        /// </summary>
        public async Task UpdateWorkflows(IEnumerable<MyWorkflow> workflows, CancellationToken cancellationToken)
        {
            foreach (var workflow in workflows)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    _logger.Info($"Updating workflow: \"{workflow.Name}\"");
                    await _syncJobUpdater.UpdateJobAsync(workflow);
                }
                catch (Exception ex)
                {
                    _logger.Error($"Failed to update workflow: \"{workflow.Name}\"", ex);
                }
            }

            // Local jobs are matched to workflows by JobId against TemplateId. Example: local jobs
            // A and B with only A's template downloaded deletes B. An empty workflow list deletes
            // every local job.
            var jobsToDelete = (await _jobRepository.GetAllJobsAsync())
                .Where(existingJob => !workflows.Any(workflow => workflow.TemplateId == existingJob.JobId))
                .ToList();

            foreach (var existingJobToDelete in jobsToDelete)
            {
                // Outside the try, so cancellation stops the delete pass instead of being logged
                // per job.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    _logger.Info($"Deleting workflow: \"{existingJobToDelete.Name}\"");
                    await _syncJobUpdater.DeleteJobAsync(existingJobToDelete);
                }
                catch (Exception ex)
                {
                    _logger.Error($"Failed to delete workflow: \"{existingJobToDelete.Name}\"", ex);
                }
            }
        }
    }
}
