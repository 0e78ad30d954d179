/*
 * An Android job service that uploads queued resource sync tasks in the background. OnStartJob
 * resolves dependencies from the app container on first use, records a cancellation source under
 * the job id and starts ProcessResourceUploadSyncTasks on the thread pool. That method claims
 * pending tasks under a static semaphore, hands each to a ResourceUploadSyncQueueProcessor, then
 * deletes or re-marks it by result. Afterwards it reports the job finished, resets unprocessed
 * tasks to Pending, and either queues another platform job or publishes a completion message.
 * OnStopJob and Dispose cancel running work through the shared token dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.Content;
using Autofac;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Components.Hashing;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Models.Sync;
using Cyriro.Mobile.Services.Support.Sync;
using MoreLinq;
using Newtonsoft.Json;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.Services.Support;
using WorkfloPlus.Core.WebApi.Resource;

namespace WorkfloPlus.AndroidSyncQueue
{
	[Service(Exported = true, Permission = Android.Manifest.Permission.BindJobService)]
	public class ResourceUploadSyncQueueService: JobService
	{
		#region Class Members

		const string AnalyticsEventSyncTaskSuccessful = "SyncTask Successful";
		const string AnalyticsEventSyncTaskFailed = "SyncTask Failed";

		/// <summary>
		/// Static, so every service instance and job shares it, and only one job at a time claims
		/// pending tasks from the repository.
		/// </summary>
		static readonly SemaphoreSlim _lockAsync = new SemaphoreSlim(1, 1);
		/// <summary>
		/// Static lock that guards both one-time initialization and every access to the
		/// cancellation token dictionary.
		/// </summary>
		static readonly object _lockObj = new object();

		bool _isInitialized = false;
		IStorageProvider<string> _storageProvider;
		IStorageProvider<Stream> _streamStorageProvider;
		ILogger _logger;
		IAnalytics _analytics;
		IResourceUploadSyncTaskRepository _resourceUploadSyncTaskRepository;
		IResourceApi _resourceApi;
		/// <summary>
		/// Keyed by JobId; each entry is added in OnStartJob and disposed and removed at the end of
		/// ProcessResourceUploadSyncTasks.
		/// </summary>
		IDictionary<int, CancellationTokenSource> _cancellationTokens;
		IEventMessenger _eventMessenger;
		IHashProvider _hashProvider;
		IResourceLocator _resourceLocator;
		IPlatformSyncQueue _platformSyncQueue;

		#endregion

		#region Public Methods

		public override bool OnStartJob(JobParameters jobParameters)
		{
			InitializeIfRequired();

			_logger.Info($"JobId=[{jobParameters.JobId}] OnStartJob");

			// Returning true tells the JobScheduler the work continues on another thread, so
			// JobFinished must be called later.
			bool result = true;

			try
			{
				var cancellationTokenSource = new CancellationTokenSource();

				lock (_lockObj)
				{
					// Add throws if this JobId is already running; the catch below then logs it
					// and returns false, and no second task starts.
					_cancellationTokens.Add(jobParameters.JobId, cancellationTokenSource);
				}

				Task.Run(async () => await ProcessResourceUploadSyncTasks(jobParameters, cancellationTokenSource.Token), cancellationTokenSource.Token);
			}
			catch (Exception ex)
			{
				_logger.Error($"JobId=[{jobParameters.JobId}] - Exception starting job", ex);
				_analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
				result = false;
			}

			return result;
		}

		public override bool OnStopJob(JobParameters jobParameters)
		{
			_logger.Info($"JobId=[{jobParameters.JobId}] OnStopJob");

			lock (_lockObj)
			{
				// A job that has already finished has no entry, so stopping it is a no-op.
				if (_cancellationTokens.ContainsKey(jobParameters.JobId))
				{
					_cancellationTokens[jobParameters.JobId].Cancel();
				}
			}

			// False asks the scheduler not to reschedule; requeueing is handled at the end of
			// ProcessResourceUploadSyncTasks.
			return false;
		}

		#endregion

		#region Private Methods

		protected override void Dispose(bool disposing)
		{
			if (disposing && _cancellationTokens != null)
			{
				foreach (var jobId in _cancellationTokens.Keys)
				{
					_cancellationTokens[jobId].Cancel();
				}
			}

			base.Dispose(disposing);
		}

		void InitializeIfRequired()
		{
			lock (_lockObj)
			{
				if (!_isInitialized)
				{
					// Runs first because the container resolves below only work once the app is
					// initialized.
					SyncQueueServiceAppInitializer.InitializeAppIfRequired(ApplicationContext);

					_storageProvider = WorkfloPlus.Core.App.Container
						.Resolve<IStorageProvider<string>>();

					_streamStorageProvider = WorkfloPlus.Core.App.Container
						.Resolve<IStorageProvider<Stream>>();

					_logger = WorkfloPlus.Core.App.Container
						.Resolve<ILogger>();

					_analytics = WorkfloPlus.Core.App.Container
						.Resolve<IAnalytics>();

					_resourceUploadSyncTaskRepository = WorkfloPlus.Core.App.Container
						.Resolve<IResourceUploadSyncTaskRepository>();

					_resourceApi = WorkfloPlus.Core.App.Container
						.Resolve<IResourceApi>();

					_eventMessenger = WorkfloPlus.Core.App.Container
						.Resolve<IEventMessenger>();

					_hashProvider = WorkfloPlus.Core.App.Container
						.Resolve<IHashProvider>();

					_resourceLocator = WorkfloPlus.Core.App.Container
						.Resolve<IResourceLocator>();

					_platformSyncQueue = WorkfloPlus.Core.App.Container
						.Resolve<IPlatformSyncQueue>();

					_cancellationTokens = new ConcurrentDictionary<int, CancellationTokenSource>();

					_isInitialized = true;
				}
			}
		}

		async Task ProcessResourceUploadSyncTasks(JobParameters jobParameters, CancellationToken cancellationToken)
		{
			IList<ResourceUploadSyncTask> syncTaskList = null;
			object exceptionDetail = null;

			try
			{
				try
				{
					await _lockAsync.WaitAsync();

					syncTaskList = await _resourceUploadSyncTaskRepository.ActivatePendingSyncTasksForProcessingAsync();
				}
				finally
				{
					_lockAsync.Release();
				}

				var taskCount = syncTaskList?.Count ?? 0;

				_logger.Info($"JobId=[{jobParameters.JobId}] found {taskCount} sync tasks to process");

				// Zero is used both when no tasks are found and when the repository returns null.
				if (taskCount > 0)
				{
					var resourceUploadSyncQueueProcessor = new ResourceUploadSyncQueueProcessor(
						_storageProvider,
						_streamStorageProvider,
						_logger,
						_resourceUploadSyncTaskRepository,
						_resourceApi,
						_eventMessenger,
						_hashProvider,
						_resourceLocator);

					for (int taskIndex = 0; taskIndex < taskCount; taskIndex++)
					{
						cancellationToken.ThrowIfCancellationRequested();

						_logger.Info($"JobId=[{jobParameters.JobId}] - Processing pending sync task {taskIndex + 1} of {taskCount}");

						// Always takes the head and removes it after handling. If the loop stops
						// early, syncTaskList then holds only unhandled tasks, including the
						// current one when it threw before RemoveAt.
						var syncTask = syncTaskList[0];

						var resultReason = await resourceUploadSyncQueueProcessor.ProcessResourceUploadSyncTask(jobParameters, syncTask, cancellationToken);

						switch (resultReason)
						{
							// Success and FailedNoRetry both delete the task. FailedShouldRetry
							// parks it in a failed status. FailedShouldRetryNow sets it back to
							// Pending so HasPendingSyncTasksAsync triggers a requeue.
							case SyncQueueServiceResult.Success:
								await _resourceUploadSyncTaskRepository.DeleteAsync(syncTask.SyncTaskId);
								_analytics.TrackEvent(AnalyticsEventSyncTaskSuccessful);
								break;
							case SyncQueueServiceResult.FailedShouldRetry:
								await _resourceUploadSyncTaskRepository.UpdateSyncTaskStatusAsync(syncTask.SyncTaskId, SyncTaskStatus.FailedShouldRetry);
								_analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
								break;
							case SyncQueueServiceResult.FailedNoRetry:
								await _resourceUploadSyncTaskRepository.DeleteAsync(syncTask.SyncTaskId);
								_analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
								break;
							case SyncQueueServiceResult.FailedShouldRetryNow:
								await _resourceUploadSyncTaskRepository.UpdateSyncTaskStatusAsync(syncTask.SyncTaskId, SyncTaskStatus.Pending);
								_analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
								break;
						}

						syncTaskList.RemoveAt(0);
						syncTask = null;
					}

					resourceUploadSyncQueueProcessor = null;
				}
			}
			catch (OperationCanceledException)
			{
				_logger.Info($"JobId=[{jobParameters.JobId}] cancelled");
			}
			catch (Exception ex)
			{
				exceptionDetail = ex;
			}

			// Passing false means no scheduler reschedule; any further run comes from
			// QueueResourceUploadSyncQueueServiceAsync below.
			JobFinished(jobParameters, false);

			lock (_lockObj)
			{
				_cancellationTokens[jobParameters.JobId].Dispose();
				_cancellationTokens.Remove(jobParameters.JobId);
			}

			// Leftovers return to Pending so a later job can claim them. For example, with 3 tasks
			// claimed and cancellation after the first, the 2 left are reverted.
			if (syncTaskList != null)
			{
				foreach (var syncTask in syncTaskList)
				{
					_logger.Info($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] JobInstanceId=[{syncTask.JobInstanceId}] - Reverting status to pending ");
					await _resourceUploadSyncTaskRepository.UpdateSyncTaskStatusAsync(syncTask.SyncTaskId, SyncTaskStatus.Pending);
				}
			}

			if (await _resourceUploadSyncTaskRepository.HasPendingSyncTasksAsync())
			{
				var platformJobId = await _platformSyncQueue.QueueResourceUploadSyncQueueServiceAsync();

				_logger.Info($"JobId=[{jobParameters.JobId}] - Finished, requeued PlatformJobId=[{platformJobId}] to proccess additional pending sync tasks");
			}
			else
			{
				_logger.Info($"JobId=[{jobParameters.JobId}] - Finished, no pending sync tasks remaining");
				_eventMessenger.Publish(new SyncUploadMessage() { MessageType = SyncUploadMessageType.Completed });
			}

			// Rethrows the stored failure only after cleanup and requeueing, and
			// ExceptionDispatchInfo keeps the original stack trace.
			if (exceptionDetail != null)
			{
				var exception = exceptionDetail as Exception;
				if (exception != null)
					ExceptionDispatchInfo.Capture(exception).Throw();
			}
		}

		#endregion
	}
}
