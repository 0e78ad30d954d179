/*
 * Uploads one job instance's local state to the server as a single JSON request and turns the
 * outcome into a SyncQueueServiceResult that tells the sync queue whether to retry.
 * ProcessJsonSyncTask reads the job instance and its steps from the repositories and attaches
 * child steps to group steps. It then splits the steps by status, builds a job model and posts it
 * to the basicSync endpoint through the authenticated request handler. Start and Stop
 * SyncUploadMessage events bracket the upload, with Stop sent from the finally block. Cancellation
 * leaves the method as an OperationCanceledException, while every other failure becomes a retry or
 * no-retry result.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App.Job;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Steps;
using Cyriro.Mobile.Models.Sync;
using Cyriro.Mobile.Services.Support.Http.Request;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders;

namespace WorkfloPlus.AndroidSyncQueue
{
    public class JobInstanceUploadSyncQueueProcessor
    {
        /// <summary>
        /// StepType value for steps whose child steps are stored separately and must be loaded
        /// before the job model is built.
        /// </summary>
        private const string GroupStepType = "GroupStep";

        /// <summary>
        /// Set only by the constructor; the processor keeps no other state between calls.
        /// </summary>
        private IHttpRequestBuilder _httpRequestBuilder;
        private IAuthenticatedApiRequestHandler _authenticatedApiRequestHandler;
        private ILogger _logger;
        private IJobInstanceRepository _jobInstanceRepository;
        private IJobInstanceStepRepository _jobInstanceStepRepository;
        private IChildStepRepository _childStepRepository;
        private IJobModelBuilder _jobModelBuilder;
        private IEventMessenger _eventMessenger;
        private IAppState _appState;

        public JobInstanceUploadSyncQueueProcessor(IHttpRequestBuilder httpRequestBuilder, IAuthenticatedApiRequestHandler authenticatedApiRequestHandler, ILogger logger,
            IJobInstanceRepository jobInstanceRepository, IJobInstanceStepRepository jobInstanceStepRepository, IChildStepRepository childStepRepository,
            IJobModelBuilder jobModelBuilder, IEventMessenger eventMessenger, IAppState appState)
        {
            _httpRequestBuilder = httpRequestBuilder;
            _authenticatedApiRequestHandler = authenticatedApiRequestHandler;
            _logger = logger;
            _jobInstanceRepository = jobInstanceRepository;
            _jobInstanceStepRepository = jobInstanceStepRepository;
            _childStepRepository = childStepRepository;
            _jobModelBuilder = jobModelBuilder;
            _eventMessenger = eventMessenger;
            _appState = appState;
        }

        /// <summary>
        /// Returns Success only for a success status code. Returns FailedShouldRetry, FailedNoRetry
        /// or FailedShouldRetryNow for the handled failures, and throws OperationCanceledException
        /// when the token is cancelled.
        /// </summary>
        public async Task<SyncQueueServiceResult> ProcessJsonSyncTask(JobParameters jobParameters, JobInstanceSyncTask syncTask, CancellationToken cancellationToken)
        {
            _logger.Info($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] JobInstanceId=[{syncTask.JobInstanceId}] - ProcessJsonSyncTask - starting");

            HttpResponseMessage response = null;

            try
            {
                var jobInstance = await _jobInstanceRepository.GetJobInstanceByJobInstanceIdAsync(syncTask.JobInstanceId);
                var jobInstanceSteps = await _jobInstanceStepRepository.GetAllJobInstanceStepsAsync(syncTask.JobInstanceId);

                // Each group step gets its ChildStepModels filled in place, so the builder below
                // sees them through the same step objects.
                var groupSteps = jobInstanceSteps?.Where(x => x.StepType == GroupStepType);
                foreach (var groupStep in groupSteps)
                {
                    var childSteps = await _childStepRepository.GetAllChildStepsAsync(groupStep.JobInstanceStepId);
                    groupStep.ChildStepModels = childSteps;
                }

                // Only the first step with Current status is used; if there is none, null is
                // passed to the builder.
                var currentStep = jobInstanceSteps.FirstOrDefault(x => x.StepStatus == JobInstanceStepStatus.Current);
                var completedSteps = jobInstanceSteps.Where(x => x.StepStatus == JobInstanceStepStatus.Complete).ToArray();
                var cancelledSteps = jobInstanceSteps.Where(x => x.StepStatus == JobInstanceStepStatus.Cancelled).ToArray();

                var jobModel = _jobModelBuilder.BuildJobModel(jobInstance, currentStep, completedSteps, cancelledSteps);

                _logger.Info($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] JobInstanceId=[{syncTask.JobInstanceId}] - ProcessJsonSyncTask - Sending API request - " +
                             $"JobTitle =[{jobModel?.Metadata?.JobTitle}] " +
                             $"Status=[{jobModel?.Metadata?.Status}] UpdatedTimestamp=[{jobModel?.Metadata?.Updated}] " +
                             $"CurrentStepId=[{jobModel?.Metadata?.CurrentStep?.SingleStep?.StepId}] CurrentUniqueStepId=[{jobModel?.Metadata?.CurrentStep?.SingleStep?.UniqueStepId}] " +
                             $"NumCompletedSteps=[{jobModel?.CompletedSteps?.Count()}] NumCancelledSteps=[{jobModel?.CancelledSteps?.Count()}]");

                // The path is relative and is resolved against the current authentication context.
                var jobMetadataUri = _appState.AuthenticationContext.BuildServiceUri("/jobs/v1/basicSync");

                var request = _httpRequestBuilder.BuildPostRequestWithJsonSerializedContent(jobMetadataUri.ToString(), jobModel, true);

                // Start is published only after the request is built. A failure before this point
                // still produces a Stop in the finally block, with no Start before it.
                _eventMessenger.Publish(new SyncUploadMessage { JobInstanceId = syncTask.JobInstanceId, MessageType = SyncUploadMessageType.Start });

                // Checked before sending, so a cancelled token skips the network call. The
                // exception goes to the OperationCanceledException catch below.
                cancellationToken.ThrowIfCancellationRequested();

                response = await _authenticatedApiRequestHandler.ExecuteAuthenticatedApiRequest(request, cancellationToken);

                // Any success status counts as uploaded; the response body is not read on this
                // path.
                if (response.IsSuccessStatusCode)
                {
                    _logger.Info($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessJsonSyncTask - API request successful");
                    return SyncQueueServiceResult.Success;
                }

                // A failed response while cancellation is requested is reported as cancellation
                // rather than as a result. The exception thrown here is also caught and rethrown
                // by the OperationCanceledException clause below.
                if (cancellationToken.IsCancellationRequested)
                {
                    _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessJsonSyncTask - API request failed but cancellation was requested - SyncTask will be set back to pending for retry");
                    throw new OperationCanceledException("ProcessJsonSyncTask - API request failed but cancellation was requested - SyncTask will be set back to pending for retry", cancellationToken);
                }

                // The body is read only for the failure log messages.
                var responseBody = await response.Content.ReadAsStringAsync();

                // The status code alone decides between FailedShouldRetry and FailedNoRetry.
                if (SyncQueueServiceRetryCriteria.ShouldRetry(response.StatusCode))
                {
                    _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessJsonSyncTask - Failed with non-success status code but will retry: {response.StatusCode} {responseBody}");
                    return SyncQueueServiceResult.FailedShouldRetry;
                }

                _logger.Error($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessJsonSyncTask - Failed with non-success status code but WILL NOT be retried: {response.StatusCode} {responseBody}");
                return SyncQueueServiceResult.FailedNoRetry;
            }
            catch (OperationCanceledException)
            {
                // Handles the checks at the token and the throw above, plus any cancellation
                // raised inside the request handler. They are rethrown unchanged after logging,
                // and the finally block still runs.
                _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessJsonSyncTask - Operation cancelled");
                throw;
            }
            catch (InvalidOperationException invalidOperationException) when (invalidOperationException.Message.Contains("Cannot send the same request message multiple times."))
            {
                // Matched by exception message text, so only an InvalidOperationException with
                // exactly this wording reaches here. It yields FailedShouldRetryNow instead of
                // FailedShouldRetry.
                _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessJsonSyncTask - Failed with exception but cancellation was requested - SyncTask will be set back to pending for retry: {invalidOperationException.Message}", invalidOperationException);
                return SyncQueueServiceResult.FailedShouldRetryNow;
            }
            catch (Exception exception)
            {
                // Any other exception, such as a network error or a repository or builder failure,
                // ends up here. If the token is cancelled it is wrapped as the inner exception of
                // an OperationCanceledException; otherwise the task is marked for retry.
                if (cancellationToken.IsCancellationRequested)
                {
                    _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessJsonSyncTask - Failed with exception but cancellation was requested - SyncTask will be set back to pending for retry: {exception.Message}", exception);
                    throw new OperationCanceledException("ProcessJsonSyncTask - Failed with exception but cancellation was requested - SyncTask will be set back to pending for retry", exception, cancellationToken);
                }

                _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessJsonSyncTask - Failed with exception and will be retried: {exception.Message}", exception);
                return SyncQueueServiceResult.FailedShouldRetry;
            }
            finally
            {
                // The response is still null if the method failed before the request was sent.
                response?.Dispose();
                // Published on every exit path, including rethrown exceptions, so listeners
                // waiting on Start get a matching Stop.
                _eventMessenger.Publish(new SyncUploadMessage { JobInstanceId = syncTask.JobInstanceId, MessageType = SyncUploadMessageType.Stop });
            }
        }
    }
}
