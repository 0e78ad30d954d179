/*
 * Uploads one job instance's local state to the jobs sync API and turns the outcome into a
 * SyncQueueServiceResult for the sync queue. It loads the job instance and its steps from the
 * repositories, attaches child steps to group steps, and splits the steps by status. It then
 * builds a job model, POSTs it as JSON to "/jobs/v1/basicSync" through the authenticated request
 * handler, and maps the response or exception to success, retry, no-retry or cancellation. A Start
 * message is published just before the network call, and a Finish message is published in the
 * finally block for every outcome.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App.Job;
using Cyriro.Mobile.Services.Support.Http.Request;
using Cyriro.Mobile.Application.Support.Logging;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders;
using Cyriro.Mobile.Models.Steps;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Models.Sync;

namespace WorkfloPlus.AndroidSyncQueue
{
    public class JobInstanceUploadSyncQueueProcessor
    {
        /// <summary>
        /// Steps whose StepType equals this value get their child steps loaded before the model is
        /// built.
        /// </summary>
        private const string GroupStepType = "GroupStep";
        
        private IHttpRequestBuilder _httpRequestBuilder;
        private IAuthenticatedApiRequestHandler _authenticatedApiRequestHandler;
        private ILogger _logger;
        private IJobInstanceRepository _jobInstanceRepository;
        private IJobInstanceStepRepository _jobInstanceStepRepository;
        private IChildStepRepository _childStepRepository;
        private IJobModelBuilder _jobModelBuilder;
        private IEventMessenger _eventMessenger;
        private IAppState _appState;

        /// <summary>
        /// Only stores the injected dependencies; nothing is checked for null here, so a missing
        /// dependency fails at its first use inside ProcessJsonSyncTask.
        /// </summary>
        public JobInstanceUploadSyncQueueProcessor(
            IHttpRequestBuilder httpRequestBuilder,
            IAuthenticatedApiRequestHandler authenticatedApiRequestHandler,
            ILogger logger,
            IJobInstanceRepository jobInstanceRepository,
            IJobInstanceStepRepository jobInstanceStepRepository,
            IChildStepRepository childStepRepository,
            IJobModelBuilder jobModelBuilder,
            IEventMessenger eventMessenger,
            IAppState appState
        )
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
        /// Returns Success, FailedShouldRetry, FailedNoRetry or FailedShouldRetryNow, or throws
        /// OperationCanceledException when cancellation is involved; jobParameters is used only for
        /// its JobId in log lines.
        /// </summary>
        public async Task<SyncQueueServiceResult> ProcessJsonSyncTask(JobParameters jobParameters, JobInstanceSyncTask syncTask, CancellationToken cancellationToken)
        {
            // Declared outside the try so the finally block can dispose it; it stays null when
            // failure happens before a response arrives.
            HttpResponseMessage httpResponseMessage = null;

            try
            {
                _logger.Info($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] JobInstanceId=[{syncTask.JobInstanceId}] - ProcessJsonSyncTask - starting");
                
                var jobInstanceModel = await _jobInstanceRepository.GetJobInstanceByJobInstanceIdAsync(syncTask.JobInstanceId);
                var jobInstanceSteps = await _jobInstanceStepRepository.GetAllJobInstanceStepsAsync(syncTask.JobInstanceId);

                //Fetch child steps for steps with StepType=GroupStep
                foreach (var groupStep in jobInstanceSteps?.Where(x => x.StepType == GroupStepType))
                {
                    // The child steps are assigned onto the step object itself, which is what lets
                    // BuildJobModel see them, so this loop must finish before the model is built.
                    groupStep.ChildStepModels = await _childStepRepository.GetAllChildStepsAsync(groupStep.JobInstanceStepId);
                }

                // Only the first InProgress step is used, and it is null when none is in progress;
                // steps with any status other than InProgress, Complete or Cancelled are not
                // passed to the builder.
                var currentInProgressStep = jobInstanceSteps.FirstOrDefault(x => x.StepStatus == JobInstanceStepStatus.InProgress);
                var completedSteps = jobInstanceSteps.Where(x => x.StepStatus == JobInstanceStepStatus.Complete).ToArray();
                var cancelledSteps = jobInstanceSteps.Where(x => x.StepStatus == JobInstanceStepStatus.Cancelled).ToArray();

                var jobModelForSync = _jobModelBuilder.BuildJobModel(jobInstanceModel, currentInProgressStep, completedSteps, cancelledSteps);

                // Every access is null-conditional so that a model with missing metadata or step
                // lists still produces a log line instead of throwing here.
                _logger.Info($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] JobInstanceId=[{syncTask.JobInstanceId}] - ProcessJsonSyncTask - Sending API request - " +
                    $"JobTitle =[{jobModelForSync?.Metadata?.JobTitle}] " +
                    $"Status=[{jobModelForSync?.Metadata?.Status}] UpdatedTimestamp=[{jobModelForSync?.Metadata?.Updated}] " +
                    $"CurrentStepId=[{jobModelForSync?.Metadata?.CurrentStep?.SingleStep?.StepId}] CurrentUniqueStepId=[{jobModelForSync?.Metadata?.CurrentStep?.SingleStep?.UniqueStepId}] " +
                    $"NumCompletedSteps=[{jobModelForSync?.CompletedSteps?.Count()}] NumCancelledSteps=[{jobModelForSync?.CancelledSteps?.Count()}]");
                
                // The service address comes from the current authentication context in app state,
                // so the path is resolved against whichever service the user is signed into.
                var pathUri = _appState.AuthenticationContext.BuildServiceUri("/jobs/v1/basicSync");
                var httpRequestMessage = _httpRequestBuilder.BuildPostRequestWithJsonSerializedContent(pathUri.ToString(), jobModelForSync);

                //Notify UI that sync is starting
                _eventMessenger.Publish(new SyncUploadMessage() { JobInstanceId = syncTask.JobInstanceId, MessageType = SyncUploadMessageType.Start });

                // Checked after Start is published but before the request is sent; the throw lands
                // in the OperationCanceledException catch, which rethrows, while finally still
                // publishes Finish.
                cancellationToken.ThrowIfCancellationRequested();

                //Call sync API
                httpResponseMessage = await _authenticatedApiRequestHandler.ExecuteAuthenticatedApiRequest(httpRequestMessage, cancellationToken);

                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    _logger.Info($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessJsonSyncTask - API request successful");
                    return SyncQueueServiceResult.Success;
                }
                else
                {
                    // A failed response that arrives after cancellation is reported as
                    // cancellation rather than as a status-code failure, so the retry criteria
                    // below are not applied.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessJsonSyncTask - API request failed but cancellation was requested - SyncTask will be set back to pending for retry");
                        throw new OperationCanceledException("ProcessJsonSyncTask - API request failed but cancellation was requested - SyncTask will be set back to pending for retry", cancellationToken);
                    }
                    
                    // The body is read only so it can appear in the warning or error log.
                    var content = await httpResponseMessage.Content.ReadAsStringAsync();

                    // The status code alone decides between FailedShouldRetry and FailedNoRetry.
                    if (SyncQueueServiceRetryCriteria.ShouldRetry(httpResponseMessage.StatusCode))
                    {
                        _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessJsonSyncTask - Failed with non-success status code but will retry: {httpResponseMessage.StatusCode} {content}");
                        return SyncQueueServiceResult.FailedShouldRetry;
                    }
                    else
                    {
                        _logger.Error($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessJsonSyncTask - Failed with non-success status code but WILL NOT be retried: {httpResponseMessage.StatusCode} {content}");
                        return SyncQueueServiceResult.FailedNoRetry;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Also catches the OperationCanceledException thrown inside the try for a failed
                // response under cancellation; it is rethrown unchanged to the caller.
                _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessJsonSyncTask - Operation cancelled");
                throw;
            }
            catch (InvalidOperationException ex) when (ex.Message.Contains("Cannot send the same request message multiple times."))
            {
                //When cancellation is requested this exception can be thrown instead of OperationCanceledException,
                //so it is treated as the cancellation case
                _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessJsonSyncTask - Failed with exception but cancellation was requested - SyncTask will be set back to pending for retry: {ex.Message}", ex);
                // Matched on the exception message text, and returned as a result instead of
                // thrown, unlike the other cancellation paths.
                return SyncQueueServiceResult.FailedShouldRetryNow;
            }
            catch (Exception ex)
            {
                // For any other exception raised while cancellation is requested, a new
                // OperationCanceledException wraps the original and carries the token; being
                // thrown from a catch clause, it propagates to the caller.
                if (cancellationToken.IsCancellationRequested)
                {
                    _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessJsonSyncTask - Failed with exception but cancellation was requested - SyncTask will be set back to pending for retry: {ex.Message}", ex);
                    throw new OperationCanceledException("ProcessJsonSyncTask - Failed with exception but cancellation was requested - SyncTask will be set back to pending for retry", ex, cancellationToken);
                }

                // Every remaining exception is treated as retryable, including repository or
                // model-building failures that happen before any request is sent.
                _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessJsonSyncTask - Failed with exception and will be retried: {ex.Message}", ex);
                return SyncQueueServiceResult.FailedShouldRetry;
            }
            finally
            {
                // Finish is published even when the method failed before Start was published, so
                // UI listeners can receive a Finish without a matching Start.
                httpResponseMessage?.Dispose();

                //Notify UI that sync is finished
                _eventMessenger.Publish(new SyncUploadMessage() { JobInstanceId = syncTask.JobInstanceId, MessageType = SyncUploadMessageType.Finish });
            }
        }
    }
}
