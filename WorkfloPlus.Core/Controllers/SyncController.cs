/*
 * Coordinates pulling user data from the server into the app: settings, the job list, job
 * instances, collections, scheduled jobs and job suggestions, each through its own sync service.
 * The public sync entry points first take the sync-download lock from the shared app state and get
 * a cancellation token from it. They then run one or more private steps in a fixed order, and in a
 * finally block release the lock and publish SyncComplete. After the job list and collections
 * steps, background auto-downloads may start. Those take separate locks and queue files on the
 * download service, skipping anything already on disk or already downloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Models.Download;
using WorkfloPlus.Core.Models;
using WorkfloPlus.Core.Services;

namespace WorkfloPlus.Core.Controllers
{
    public class SyncController : ISyncController
    {
        /// <summary>
        /// Event names sent to analytics; each sync step sends a Started event before calling its
        /// service and then exactly one of its Successful or Failed events.
        /// </summary>
        private const string AnalyticsEventSyncStart = "Synchronize User Data Started";
		private const string AnalyticsEventSyncSuccess = "Synchronize User Data Successful";
		private const string AnalyticsEventSyncFailed = "Synchronize User Data Failed";
		private const string AnalyticsEventSyncSettingsStart = "Synchronize Settings Data Started";
		private const string AnalyticsEventSyncSettingsSuccess = "Synchronize Settings Data Successful";
		private const string AnalyticsEventSyncSettingsFailed = "Synchronize Settings Data Failed";
		private const string AnalyticsEventSyncJobStart = "Synchronize Job Data Started";
		private const string AnalyticsEventSyncJobSuccess = "Synchronize Job Data Successful";
		private const string AnalyticsEventSyncJobFailed = "Synchronize Job Data Failed";
		private const string AnalyticsEventSyncJobInstancesStart = "Synchronize JobInstances Started";
		private const string AnalyticsEventSyncJobInstancesSuccess = "Synchronize JobInstances Successful";
		private const string AnalyticsEventSyncJobInstancesFailed = "Synchronize JobInstances Failed";
		private const string AnalyticsEventSyncCollectionsStart = "Synchronize Collections Data Started";
		private const string AnalyticsEventSyncCollectionsSuccess = "Synchronize Collections Data Successful";
		private const string AnalyticsEventSyncCollectionsFailed = "Synchronize Collections Data Failed";
		private const string AnalyticsEventSyncJobSuggestionsStart = "Synchronize JobSuggestions Started";
		private const string AnalyticsEventSyncJobSuggestionsSuccess = "Synchronize JobSuggestions Successful";
		private const string AnalyticsEventSyncJobSuggestionsFailed = "Synchronize JobSuggestions Failed";
		private const string AnalyticsEventSyncScheduledJobsStart = "Synchronize ScheduledJobs Started";
		private const string AnalyticsEventSyncScheduledJobsSuccess = "Synchronize ScheduledJobs Successful";
		private const string AnalyticsEventSyncScheduledJobsFailed = "Synchronize ScheduledJobs Failed";
		private const string AnalyticsEventAutoJobDownloadStart = "AutoJobDownload Started";
		private const string AnalyticsEventAutoJobDownloadSuccess = "AutoJobDownload Jobs Queued Successfully";

		private readonly IAnalytics _analytics;
		private readonly ISyncSettingsService _syncSettingsService;
		private readonly ISyncJobService _syncJobService;
		private readonly ISyncJobInstanceService _syncJobInstanceService;
		private readonly IAppState _appState;
		private readonly IJobService _jobService;
		private readonly IEventMessenger _eventMessenger;
		private readonly ILogger _logger;
		private readonly ISyncWorkflowFileService _syncWorkflowFileService;
		private readonly IDownloadService _downloadService;
		private readonly ISettingsService _settingsService;
		private readonly ISyncCollectionsService _syncCollectionsService;
		private readonly ISyncScheduledJobsService _syncScheduledJobsService;

		public SyncController(IAnalytics analytics, ISyncSettingsService syncSettingsService, ISyncJobService syncJobService, ISyncJobInstanceService syncJobInstanceService, IAppState appState, IJobService jobService, IEventMessenger eventMessenger, ILogger logger, ISyncWorkflowFileService syncWorkflowFileService, IDownloadService downloadService, ISettingsService settingsService, ISyncCollectionsService syncCollectionsService, ISyncScheduledJobsService syncScheduledJobsService)
        {
            _analytics = analytics;
            _syncSettingsService = syncSettingsService;
            _syncJobService = syncJobService;
            _syncJobInstanceService = syncJobInstanceService;
            _appState = appState;
            _jobService = jobService;
            _eventMessenger = eventMessenger;
            _logger = logger;
            _syncWorkflowFileService = syncWorkflowFileService;
            _downloadService = downloadService;
            _settingsService = settingsService;
            _syncCollectionsService = syncCollectionsService;
            _syncScheduledJobsService = syncScheduledJobsService;
        }

        /// <summary>
        /// Runs the full sync chain, stopping at the first step whose status is not Done and
        /// returning that status; later steps are skipped but still logged nowhere. With no access
        /// token it returns Done at once, without taking the lock or publishing any message.
        /// </summary>
        public async Task<WebApi.ApiResultStatus> SynchronizeUserDataAsync(bool syncSettings)
		{
			if (_appState.AccessToken == null) {
				_logger.Warn("SynchronizeUserDataAsync: Not logged in, skipping sync");
				return WebApi.ApiResultStatus.Done;
			}

			// Starts at Done so that, when syncSettings is false, the job list step still runs.
			var result = WebApi.ApiResultStatus.Done;

			// A null source is treated as another sync already holding the lock.
			var cancellationTokenSource = _appState.TryGetSyncDownloadLock();

			if (cancellationTokenSource != null) {


				try
				{
					_logger.Debug("SynchronizeUserDataAsync: Sync starting...");
					_eventMessenger.Publish(new SyncMessage {MessageType = SyncMessageType.SyncStarted});

					_analytics.TrackEvent(AnalyticsEventSyncStart);

					// Step order is settings, job list, job instances, collections, scheduled
					// jobs, suggestions; e.g. if the job list returns a non-Done status, the four
					// later steps never run and that status is returned.
					if (syncSettings) {
						result = await SynchronizeSettingsAsync(cancellationTokenSource.Token);

						if (result != WebApi.ApiResultStatus.Done) {
							_logger.Warn($"SynchronizeUserDataAsync: SynchronizeSettingsAsync failed: {result}");
						}
					}

					if (result == WebApi.ApiResultStatus.Done) {
						result = await SynchronizeJobListAsync(cancellationTokenSource.Token);

						if (result != WebApi.ApiResultStatus.Done) {
							_logger.Warn($"SynchronizeUserDataAsync: SynchronizeJobListAsync failed: {result}");
						}
					}

					if (result == WebApi.ApiResultStatus.Done) {
						result = await SynchronizeJobInstancesAsync(cancellationTokenSource.Token);

						if (result != WebApi.ApiResultStatus.Done) {
							_logger.Warn($"SynchronizeUserDataAsync: SynchronizeJobInstancesAsync failed: {result}");
						}
					}

					if (result == WebApi.ApiResultStatus.Done) {
						result = await SynchronizeCollectionsAsync(cancellationTokenSource.Token);

						if (result != WebApi.ApiResultStatus.Done) {
							_logger.Warn($"SynchronizeUserDataAsync: SynchronizeCollectionsAsync failed: {result}");
						}
					}

					if (result == WebApi.ApiResultStatus.Done) {
						result = await SynchronizeScheduledJobsAsync(cancellationTokenSource.Token);

						if (result != WebApi.ApiResultStatus.Done) {
							_logger.Warn($"SynchronizeUserDataAsync: SynchronizeScheduledJobsAsync failed: {result}");
						}
					}

					if (result == WebApi.ApiResultStatus.Done) {
						result = await SynchronizeJobSuggestionsAsync(cancellationTokenSource.Token);

						if (result != WebApi.ApiResultStatus.Done) {
							_logger.Warn($"SynchronizeUserDataAsync: SynchronizeJobSuggestionsAsync failed: {result}");
						}
					}

					// Overall success is judged by the final status alone, so Done here means
					// every step that ran returned Done.
					_analytics.TrackEvent(result == WebApi.ApiResultStatus.Done ? AnalyticsEventSyncSuccess : AnalyticsEventSyncFailed);

				} catch (Exception ex) {
					_logger.Error("SynchronizeUserDataAsync: Error occurred during sync operation", ex);
					throw;
				} finally {
					_appState.ReleaseSyncDownloadLock();
					_eventMessenger.Publish(new SyncMessage {MessageType = SyncMessageType.SyncComplete});
				}
			} else {
				_logger.Warn("SynchronizeUserDataAsync: TryGetSyncLock did not return a cancellation token");
				result = WebApi.ApiResultStatus.SyncAlreadyInProgress;
			}

			return result;
		}

		/// <summary>
		/// Both cancel methods only forward to the app state, which owns the token sources handed
		/// out by the lock methods.
		/// </summary>
		public void CancelCurrentSyncOperation() => _appState.CancelCurrentSyncOperation();

        public void CancelAutoDownloadOperation() => _appState.CancelAutoDownloadOperation();

        /// <summary>
        /// Syncs only the job list under the sync lock; the call below resolves to the private
        /// overload taking a token. There is no catch, so exceptions propagate after the finally
        /// runs.
        /// </summary>
        public async Task<WebApi.ApiResultStatus> SynchronizeJobListAsync()
        {
            WebApi.ApiResultStatus result;

			var cancellationTokenSource = _appState.TryGetSyncDownloadLock();

			if (cancellationTokenSource != null) {

				try
				{
					_logger.Debug("SynchronizeJobListAsync starting...");
					_eventMessenger.Publish(new SyncMessage {MessageType = SyncMessageType.SyncStarted});

					result = await SynchronizeJobListAsync(cancellationTokenSource.Token);

					if (result != WebApi.ApiResultStatus.Done) {
						_logger.Warn("SynchronizeJobListAsync failed");
					}
				} finally
				{
					_appState.ReleaseSyncDownloadLock();
					_eventMessenger.Publish(new SyncMessage { MessageType = SyncMessageType.SyncComplete });
				}

			} else {
				_logger.Warn("SynchronizeJobListAsync: TryGetSyncLock did not return a cancellation token");
				result = WebApi.ApiResultStatus.SyncAlreadyInProgress;
			}

			return result;
        }

        /// <summary>
        /// Syncs job instances and then suggestions under one lock hold. Suggestions run only when
        /// instances return Done.
        /// </summary>
        public async Task<WebApi.ApiResultStatus> SynchronizeJobInstancesAsync()
        {
			var cancellationTokenSource = _appState.TryGetSyncDownloadLock();

			WebApi.ApiResultStatus result;

            if (cancellationTokenSource != null) {


				try
				{
					_logger.Debug("SynchronizeJobInstancesAsync starting...");
					_eventMessenger.Publish(new SyncMessage {MessageType = SyncMessageType.SyncStarted});

					result = await SynchronizeJobInstancesAsync(cancellationTokenSource.Token);

					if (result != WebApi.ApiResultStatus.Done) {
						_logger.Warn("SynchronizeJobInstancesAsync failed");
						// Returning from inside the try still runs the finally, so the lock is
						// released and SyncComplete is published.
						return result;
					}

					result = await SynchronizeJobSuggestionsAsync(cancellationTokenSource.Token);

					if (result != WebApi.ApiResultStatus.Done) {
						_logger.Warn("SynchronizeJobSuggestionsAsync failed");
					}
				} finally
				{
					_appState.ReleaseSyncDownloadLock();
					_eventMessenger.Publish(new SyncMessage { MessageType = SyncMessageType.SyncComplete });
				}
			} else {
				_logger.Warn("SynchronizeJobInstancesAsync: TryGetSyncLock did not return a cancellation token");
				result = WebApi.ApiResultStatus.SyncAlreadyInProgress;
			}

			return result;
		}

		/// <summary>
		/// Queues downloads for jobs whose workflow files are not yet on the device, as a
		/// best-effort background task: every exception is caught and logged, so nothing reaches
		/// the caller. In Manual update mode it returns before tracking analytics or taking any
		/// lock.
		/// </summary>
		public async Task BeginAutoJobDownloadAsync()
		{
			if (_settingsService.WorkflowUpdateMode == WorkflowUpdateMode.Manual) {
				return;
			}

			// Starts as an empty list so the error message in the catch blocks can call Count()
			// even when fetching the jobs throws.
			IEnumerable<Cyriro.Mobile.Models.Job.JobModel> jobs = new List<Cyriro.Mobile.Models.Job.JobModel>();

			var jobsToQueue = new List<Cyriro.Mobile.Models.Job.JobModel>();

			_analytics.TrackEvent(AnalyticsEventAutoJobDownloadStart);

			_logger.Debug("AutoJobDownload starting...");

			// Uses its own auto-download lock, separate from the sync lock, so it can run while a
			// sync holds that lock.
			var cancellationTokenSource = _appState.TryGetAutoDownloadLock();

            if (cancellationTokenSource != null)
            {
                 try
                {
					jobs = await _jobService.GetAllJobAsync();

                    // Smallest files first, so the cheapest downloads are queued earliest. The
                    // query is lazy and is enumerated again by the Count() calls in the log
                    // messages.
                    jobs = jobs.OrderBy(x => x.JobVersionModel.FileSizeInBytes);

					foreach (var job in jobs) {
						// Checked once per job during the scan; cancelling throws
						// OperationCanceledException, which is caught below, and nothing is queued
						// because queuing happens in a second pass.
						cancellationTokenSource.Token.ThrowIfCancellationRequested();

						var queueJob = false;

						// A job qualifies only when neither the extracted workflow file nor its
						// zip exists; only then is the download service asked whether it is
						// already downloading.
						if (!_syncWorkflowFileService.WorkflowFileExists(job.JobId, job.JobVersionModel.VersionId) && !_syncWorkflowFileService.WorkflowZipExists(job.JobVersionModel.VersionId)) {
							queueJob = !await _downloadService.IsDownloadingAsync(job.JobId, job.JobVersionModel.VersionId);
						}

						// Bytes are converted to MB and rounded with the default to-even rounding,
						// then must be strictly below the limit. For example, 2,621,440 bytes is
						// 2.5 MB and rounds to 2, while 5,767,168 bytes is 5.5 MB and rounds to 6.
						if (queueJob && (Math.Round((job.JobVersionModel.FileSizeInBytes / 1048576.00))) < AppConstants.AutoDownloadSizeLimitInMb) {
						jobsToQueue.Add(job);
						}
					}

					// The token is also passed when queuing, so a cancel during this pass can stop
					// the remaining queue calls partway through.
					foreach (var job in jobsToQueue) {
						await _downloadService.QueueDownloadAsync(DownloadTaskType.Job, job.JobId, job.JobVersionModel.VersionId, cancellationTokenSource.Token);
					}

					_logger.Debug($"AutoJobDownload queued {jobsToQueue.Count}/{jobs.Count()} jobs.");
					_analytics.TrackEvent(AnalyticsEventAutoJobDownloadSuccess);

                }
                catch (OperationCanceledException ex)
                {
                  	_logger.Error("AutoJobDownload: Operation was cancelled.", ex);
                }
                catch (WorkfloPlusException ex)
                {
                    _logger.Error($"AutoJobDownload: An error occurred during the download operation and the process has stopped. {jobsToQueue.Count}/{jobs.Count()} jobs were successfully queued.", ex);
                }
                catch (Exception ex)
                {
                    _logger.Error("AutoJobDownload: An error occurred during the download operation.", ex);
                }
                finally
                {
                    _appState.ReleaseAutoDownloadLock();
                }
            } else {
				_logger.Warn("BeginAutoJobDownloadAsync: TryGetAutoDownloadLock did not return a cancellation token");
			}
        }

        /// <summary>
        /// Syncs the job list and records the last-updated date only on success. It then starts
        /// auto-download in the background, whatever the result, unless intranet mode is on. The
        /// returned status comes from the service result.
        /// </summary>
        private async Task<WebApi.ApiResultStatus> SynchronizeJobListAsync(CancellationToken cancellationToken)
        {
			_analytics.TrackEvent(AnalyticsEventSyncJobStart);

			var result = await _syncJobService.Sync(cancellationToken);

			_analytics.TrackEvent(result.WasSuccessful ? AnalyticsEventSyncJobSuccess : AnalyticsEventSyncJobFailed);

			if (result.WasSuccessful) {
				_jobService.UpdateJobsLastUpdatedDate();
			}

			if (!_settingsService.IntranetMode()) {
				// The task is started without awaiting, so the sync returns and releases its lock
				// without waiting for downloads; BeginAutoJobDownloadAsync handles its own errors
				// and lock.
				_ = Task.Run(async () =>
				{
					await BeginAutoJobDownloadAsync();
				}).ConfigureAwait(false);
			}

			return result.Status;
		}

		/// <summary>
		/// The remaining private steps share a pattern: track start, call one service with the
		/// caller's token, track success or failure from WasSuccessful, then return Status, which
		/// the public methods compare with Done.
		/// </summary>
		private async Task<WebApi.ApiResultStatus> SynchronizeSettingsAsync(CancellationToken cancellationToken)
		{
			_analytics.TrackEvent(AnalyticsEventSyncSettingsStart);

			var result = await _syncSettingsService.Sync(cancellationToken);

			_analytics.TrackEvent(result.WasSuccessful ? AnalyticsEventSyncSettingsSuccess : AnalyticsEventSyncSettingsFailed);

			return result.Status;
		}

		private async Task<WebApi.ApiResultStatus> SynchronizeJobInstancesAsync(CancellationToken cancellationToken)
		{
			_analytics.TrackEvent(AnalyticsEventSyncJobInstancesStart);

			var result = await _syncJobInstanceService.Sync(cancellationToken);

			_analytics.TrackEvent(result.WasSuccessful ? AnalyticsEventSyncJobInstancesSuccess : AnalyticsEventSyncJobInstancesFailed);

			return result.Status;
		}

		/// <summary>
		/// Unlike the job list, collection downloads start only after a successful sync, and use
		/// the collections returned by that sync.
		/// </summary>
		private async Task<WebApi.ApiResultStatus> SynchronizeCollectionsAsync(CancellationToken cancellationToken)
		{
			_analytics.TrackEvent(AnalyticsEventSyncCollectionsStart);

			var result = await _syncCollectionsService.SyncAsync(cancellationToken);

			_analytics.TrackEvent(result.WasSuccessful ? AnalyticsEventSyncCollectionsSuccess : AnalyticsEventSyncCollectionsFailed);

			if (result.WasSuccessful && !_settingsService.IntranetMode()) {
				_ = Task.Run(async () =>
				{
					await BeginCollectionDownloadAsync(result.Result.Collections);
				}).ConfigureAwait(false);
			}


			return result.Status;
		}

		/// <summary>
		/// Queues CSV downloads for collections that have no local file and are not already
		/// downloading. It takes the collections-download lock; when that lock is unavailable it
		/// returns silently. Like the job auto-download, it catches and logs every exception. It
		/// sends the AutoJobDownload analytics events.
		/// </summary>
		private async Task BeginCollectionDownloadAsync(List<WebApi.Collections.DataContracts.CollectionModel> collectionModels)
		{
			_analytics.TrackEvent(AnalyticsEventAutoJobDownloadStart);

			_logger.Debug($"CollectionDownload starting...");

			// Counts only the queue calls that completed, so the WorkfloPlusException message can
			// report how far the loop got, e.g. 3/10.
			var collectionDownloadsQueued = 0;

			var cancellationTokenSource = _appState.TryGetCollectionsDownloadLock();

			if (cancellationTokenSource != null)
			{
				try
				{
					foreach (var collectionModel in collectionModels)
					{
						// The collection id is passed as a string to the file check but as-is to
						// the download service.
						var queueCollection = !_syncCollectionsService.CollectionCsvFileExists(collectionModel.CollectionId.ToString());

						if (queueCollection)
						{
							queueCollection = !await _downloadService.IsCollectionDownloadingAsync(collectionModel.CollectionId);
						}

						if (queueCollection)
						{
							await _downloadService.QueueCollectionDownloadAsync(collectionModel, cancellationTokenSource.Token);
							collectionDownloadsQueued++;
						}
					}

					_logger.Debug($"CollectionDownload queued {collectionModels.Count} jobs.");

					_analytics.TrackEvent(AnalyticsEventAutoJobDownloadSuccess);

				}
				catch (OperationCanceledException ex)
				{
					_logger.Error("CollectionDownload: Operation was cancelled.", ex);
				}
				catch (WorkfloPlusException ex)
				{
					_logger.Error($"CollectionDownload: An error occurred during the download operation and the process has stopped. {collectionDownloadsQueued}/{collectionModels.Count()} collection downloads were successfully queued.", ex);
				}
				catch (Exception ex)
				{
					_logger.Error("CollectionDownload: An error occurred during the download operation.", ex);
				}
				finally
				{
					_appState.ReleaseCollectionsDownloadLock();
				}
			}
		}

		/// <summary>
		/// Suggestions come from the job instance service, not a separate suggestions service.
		/// </summary>
		private async Task<WebApi.ApiResultStatus> SynchronizeJobSuggestionsAsync(CancellationToken cancellationToken)
		{
			_analytics.TrackEvent(AnalyticsEventSyncJobSuggestionsStart);

			var result = await _syncJobInstanceService.SyncSuggestionsAsync(cancellationToken);

			_analytics.TrackEvent(result.WasSuccessful ? AnalyticsEventSyncJobSuggestionsSuccess : AnalyticsEventSyncJobSuggestionsFailed);

			return result.Status;
		}

		private async Task<WebApi.ApiResultStatus> SynchronizeScheduledJobsAsync(CancellationToken cancellationToken)
		{
			_analytics.TrackEvent(AnalyticsEventSyncScheduledJobsStart);

			var result = await _syncScheduledJobsService.SyncScheduledJobsAsync(cancellationToken);

			_analytics.TrackEvent(result.WasSuccessful ? AnalyticsEventSyncScheduledJobsSuccess : AnalyticsEventSyncScheduledJobsFailed);

			return result.Status;
		}
	}
}
