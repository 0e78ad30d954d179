/*
 * Sends one queued data upload to the API and turns the outcome into a SyncQueueServiceResult for
 * the caller's queue handling. The request URL is resolved against the current authentication
 * context. The JSON body goes out as a PUT for the two put-style task types and as an
 * authenticated POST otherwise, through the authenticated request handler. Failures are sorted
 * into retry later, retry now or no retry, while cancellation seen during a failed attempt is
 * raised as OperationCanceledException instead of a result.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App.Job;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Models.Sync;
using Cyriro.Mobile.Services.Support.Http.Request;
using WorkfloPlus.AndroidSyncQueue;
using WorkfloPlus.Core;
using WorkfloPlus.Core.WebApi;

namespace WorkfloPlus.Droid.Sync
{
    public class DataUploadSyncQueueProcessor
    {
        /// <summary>
        /// Collaborators supplied by the constructor and used only inside ProcessJsonSyncTask.
        /// </summary>
        private IHttpRequestBuilder _httpRequestBuilder;
        private IAuthenticatedApiRequestHandler _authenticatedApiRequestHandler;
        private ILogger _logger;
        private IAppState _appState;

        public DataUploadSyncQueueProcessor(IHttpRequestBuilder httpRequestBuilder,
            IAuthenticatedApiRequestHandler authenticatedApiRequestHandler,
            ILogger logger,
            IAppState appState)
        {
            _httpRequestBuilder = httpRequestBuilder;
            _authenticatedApiRequestHandler = authenticatedApiRequestHandler;
            _logger = logger;
            _appState = appState;
        }

        /// <summary>
        /// jobParameters is used only for its JobId in log lines; syncTask supplies the URL, type,
        /// payload and ids.
        /// </summary>
        public async Task<SyncQueueServiceResult> ProcessJsonSyncTask(JobParameters jobParameters, PostDataSyncTask syncTask, CancellationToken cancellationToken)
        {
            // Declared outside the try so the finally block can dispose it whether the call
            // returned, failed or was cancelled.
            HttpResponseMessage response = null;

            try
            {
                _logger.Info($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}]  - {nameof(ProcessJsonSyncTask)} - Sending API request - JobType =[{syncTask.SyncTaskType}] " +
                    $"ArtifactId - [{syncTask.ArtifactId}]");

                Uri requestUrl = _appState.AuthenticationContext.BuildServiceUri(syncTask.RequestUrl);
                HttpRequestMessage requestMessage;

                if (syncTask.SyncTaskType == SyncTaskType.PutDataRequest || syncTask.SyncTaskType == SyncTaskType.DrPutDataRequest)
                {
                    requestMessage = _httpRequestBuilder.BuildPutRequestWithJsonSerializedContent(
                        requestUrl.ToString(), syncTask.DataModel);
                }
                else
                {
                    requestMessage = _httpRequestBuilder.BuildPostRequestWithJsonSerializedContent(
                        requestUrl.ToString(), syncTask.DataModel, includeAuthToken: true);
                }

                // Checked after the request is built and before it is sent, so a cancellation
                // requested by now skips the network call; the exception reaches the
                // OperationCanceledException catch below and is rethrown.
                cancellationToken.ThrowIfCancellationRequested();

                response = await _authenticatedApiRequestHandler
                    .ExecuteAuthenticatedApiRequest(requestMessage, cancellationToken);

                // A success status returns Success even if cancellation was requested during the
                // call.
                if (response.IsSuccessStatusCode)
                {
                    _logger.Info($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - {nameof(ProcessJsonSyncTask)} - API request successful");
                    
                    return SyncQueueServiceResult.Success;
                }
                else
                {
                    // Cancellation is checked before the body is read, so a failed response during
                    // cancellation becomes an exception rather than a retry or no-retry result.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - {nameof(ProcessJsonSyncTask)} - API request failed but cancellation was requested - SyncTask will be set back to pending for retry");
                        
                        throw new OperationCanceledException($"{nameof(ProcessJsonSyncTask)} - API request failed but cancellation was requested - SyncTask will be set back to pending for retry", cancellationToken);
                    }

                    string responseStr = await response.Content.ReadAsStringAsync();

                    // SyncQueueServiceRetryCriteria decides from the status code alone which
                    // failures are retried later; anything it rejects falls through to the checks
                    // below.
                    if (SyncQueueServiceRetryCriteria.ShouldRetry(response.StatusCode))
                    {
                        _logger.Warn(
                            $"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - {nameof(ProcessJsonSyncTask)} - Failed with non-success status code but will retry: {response.StatusCode} {responseStr}");
                        
                        return SyncQueueServiceResult.FailedShouldRetry;
                    }
                    else
                    {
                        // DataUploadSyncTask is only implemented for PutDataRequest & PostDataRequest SyncTask Types
                        // Additional logic is only required for responses to DataRequests
                        if (syncTask.SyncTaskType == SyncTaskType.PutDataRequest || syncTask.SyncTaskType == SyncTaskType.DrPutDataRequest)
                        {
                            // Applies to put-style tasks only: a 404, or a 409 whose body lacks
                            // "_ALREADY_", asks for an immediate retry. A 409 whose body contains
                            // "_ALREADY_" skips this and ends as FailedNoRetry, as does any code
                            // that neither check matches.
                            if (((int)response.StatusCode == 409 && !responseStr.Contains("_ALREADY_")) || (int)response.StatusCode == 404)
                            {
                                _logger.Error(
                                    $"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - {nameof(ProcessJsonSyncTask)} - Failed with conflict status code but WILL be retried immediately: {response.StatusCode} {responseStr}");

                                return SyncQueueServiceResult.FailedShouldRetryNow;
                            }
                        }

                        _logger.Error(
                            $"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - {nameof(ProcessJsonSyncTask)} - Failed with non-success status code but WILL NOT be retried: {response.StatusCode} {responseStr}");

                        return SyncQueueServiceResult.FailedNoRetry;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Catches both the token check and the exception thrown for cancellation above;
                // they are logged and rethrown unchanged, so they never turn into a retry result.
                _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - {nameof(ProcessJsonSyncTask)} - Operation cancelled");

                throw;
            }
            catch (Exception ex)
            {
                // Any other exception becomes FailedShouldRetry unless cancellation was requested.
                // In that case it is wrapped in an OperationCanceledException that keeps the
                // original as its inner exception, and the sibling catch above does not catch it
                // again.
                if (cancellationToken.IsCancellationRequested)
                {
                    _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - {nameof(ProcessJsonSyncTask)} - Failed with exception but cancellation was requested - " +
                                 $"SyncTask will be set back to pending for retry: {ex.Message}", ex);

                    throw new OperationCanceledException($"{nameof(ProcessJsonSyncTask)} - Failed with exception but cancellation was requested - SyncTask will be set back to pending for retry", ex, cancellationToken);
                }
                else
                {
                    _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - {nameof(ProcessJsonSyncTask)} - Failed with exception and will be retried: {ex.Message}", ex);

                    return SyncQueueServiceResult.FailedShouldRetry;
                }
            }
            finally
            {
                // Runs on every path, including early returns and rethrows; response is still null
                // when the failure came before any response arrived.
                response?.Dispose();
            }
        }
    }
}
