/*
 * Keeps a list of finished work summaries up to date for display. Initialize subscribes to sync
 * messages. RefreshJobInstances can first run a server sync and turn its status into an alert
 * code; it then loads the finished summaries, updates their sync status and publishes them, with
 * IsRefreshing set for the whole run. When a background sync completes, the list is reloaded from
 * the local store only, unless a refresh is already running. Selecting a row opens job details for
 * that item, and Dispose removes the subscription.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Models.WorkSummary;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Core.WebApi;

namespace WorkfloPlus.Core.ViewModels
{
    /// <summary>
    /// Finished jobs, newest state from the local store, with a pull to sync them from the server
    /// first; a row opens its job's details.
    /// </summary>
    public class JobHistoryViewModel : BaseViewModel, IWorkSummaryClickListener
    {
        /// <summary>
        /// Alert ids passed to InvokeShowAlert; the values must stay distinct so each failure can
        /// be told apart.
        /// </summary>
        public const int AlertNetworkTimeout = 1;
        public const int AlertNetworkError = 2;
        public const int AlertUnknownRefreshError = 3;
        public const int AlertSyncInProgress = 4;

        private readonly IWorkSummaryController _workSummaryController;
        private readonly ISyncController _syncController;
        private readonly IWorkSummarySyncStatusUpdater _workSummarySyncStatusUpdater;
        private readonly IAppState _appState;
        private readonly IEventMessenger _eventMessenger;
        private readonly ILogger _logger;
        /// <summary>
        /// Kept so Initialize subscribes only once and Dispose can unsubscribe.
        /// </summary>
        private ISubscription<SyncMessage> _syncSubscription;
        private IList<WorkSummaryModel> _workSummaries;
        private bool _isRefreshing;

        public override string AnalyticsScreenName => "JobHistory";

        /// <summary>
        /// The list is always replaced as a whole through SetProperty, so bindings are notified; it
        /// is never changed in place here.
        /// </summary>
        public IList<WorkSummaryModel> WorkSummaries { get => _workSummaries; private set => SetProperty(ref _workSummaries, value); }
        public bool IsRefreshing { get => _isRefreshing; private set => SetProperty(ref _isRefreshing, value); }
        /// <summary>
        /// Read from app state on every get; this class raises no change notification for it.
        /// </summary>
        public bool IsSyncDownloadInProgress => _appState.IsSyncDownloadInProgress;

        public JobHistoryViewModel(IAnalytics analytics, IAutoSignoutController autoSignoutController,
            IWorkSummaryController workSummaryController, ISyncController syncController,
            IWorkSummarySyncStatusUpdater workSummarySyncStatusUpdater, IAppState appState,
            IEventMessenger eventMessenger, ILogger logger)
            : base(analytics, autoSignoutController)
        {
            _workSummaryController = workSummaryController;
            _syncController = syncController;
            _workSummarySyncStatusUpdater = workSummarySyncStatusUpdater;
            _appState = appState;
            _eventMessenger = eventMessenger;
            _logger = logger;
        }

        /// <summary>
        /// Reloads the list whenever a background sync completes; the host loads it on resume.
        /// </summary>
        public Task Initialize()
        {
            // Without this guard, each call to Initialize would add another handler, and one
            // completed sync would trigger several reloads.
            if (_syncSubscription == null)
                _syncSubscription = _eventMessenger.Subscribe<SyncMessage>(OnSyncMessage);

            return Task.CompletedTask;
        }

        /// <summary>
        /// With syncWithServer (a pull to refresh) the job instances are synced first and a failed
        /// sync raises its alert; the local list is reloaded either way.
        /// </summary>
        public async Task RefreshJobInstances(bool syncWithServer)
        {
            IsRefreshing = true;
            try
            {
                // A failed sync only raises an alert: after a timeout, the local list still
                // reloads below.
                if (syncWithServer)
                    ShowSyncAlert(await _syncController.SynchronizeJobInstancesAsync());

                var workSummaries = await _workSummaryController.GetFinishedWorkSummariesAsync();
                // Sync flags are refreshed before the list is published, so the bound list never
                // shows stale flags.
                await _workSummarySyncStatusUpdater.RefreshSyncStatusAsync(workSummaries);
                WorkSummaries = workSummaries;
            }
            catch (Exception ex)
            {
                // Catches failures from both the sync and the load; WorkSummaries keeps its
                // previous list.
                _logger.Error("Unable to refresh the job history", ex);
                InvokeShowAlert(AlertUnknownRefreshError);
            }
            finally
            {
                // In finally so the flag clears even after a failure; otherwise OnSyncMessage
                // would skip every later reload.
                IsRefreshing = false;
            }
        }

        public void WorkSummaryItemSelected(int index)
        {
            // Takes a local copy so the bounds check and the indexing use the same list even if a
            // reload replaces it.
            var workSummaries = WorkSummaries;
            // A tap before the first load, or an out-of-range index, is ignored; for example,
            // index 3 on a 3-item list returns.
            if (workSummaries == null || index < 0 || index >= workSummaries.Count)
                return;

            var workSummary = workSummaries[index];
            InvokeNavigate<JobDetailsViewModel>(new JobDetailsNavigation
            {
                JobId = workSummary.JobId,
                JobInstanceId = workSummary.JobInstanceId,
                Title = workSummary.Title,
                ScheduledJobId = workSummary.ScheduledJobId
            });
        }

        protected override void Dispose(bool disposing)
        {
            // Cleared after unsubscribing so a second Dispose does not unsubscribe again.
            if (_syncSubscription != null)
            {
                _eventMessenger.Unsubscribe(_syncSubscription);
                _syncSubscription = null;
            }

            base.Dispose(disposing);
        }

        private void ShowSyncAlert(ApiResultStatus status)
        {
            // Done needs no alert; any status not listed here falls to the generic refresh error.
            switch (status)
            {
                case ApiResultStatus.Done:
                    break;
                case ApiResultStatus.Timeout:
                    InvokeShowAlert(AlertNetworkTimeout);
                    break;
                case ApiResultStatus.NetworkError:
                    InvokeShowAlert(AlertNetworkError);
                    break;
                case ApiResultStatus.SyncAlreadyInProgress:
                    InvokeShowAlert(AlertSyncInProgress);
                    break;
                default:
                    InvokeShowAlert(AlertUnknownRefreshError);
                    break;
            }
        }

        /// <summary>
        /// async void because it is a messenger callback; RefreshJobInstances catches its own
        /// exceptions. A refresh already running loads the list itself, so the reload is skipped.
        /// </summary>
        private async void OnSyncMessage(SyncMessage message)
        {
            if (message.MessageType == SyncMessageType.SyncComplete && !IsRefreshing)
                await RefreshJobInstances(false);
        }
    }
}
