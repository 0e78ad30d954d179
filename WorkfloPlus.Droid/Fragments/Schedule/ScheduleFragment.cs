/*
 * Shows the user's schedule as a swipe-refreshable list. The fragment acts as the view for a
 * ScheduleViewModel and feeds its data into a ScheduleAdapter. OnCreateView wires up the views and
 * the adapter. OnResume initializes the view model once, refreshes job instances and sync status,
 * and then redraws through UpdateList. Later property changes from the view model redraw the list
 * on the UI thread. Each IsSyncing change restarts a timer that rechecks sync status once after
 * three seconds. OnPause unsubscribes the view model and stops any pending timer.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Autofac;
using Cyriro.Mobile.Application.Support.Logging;
using WorkfloPlus.Core;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.Schedule;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Droid.Activities.Navigation;
using WorkfloPlus.Droid.Activities.NewJob;
using Timer = System.Timers.Timer;

namespace WorkfloPlus.Droid.Fragments.Schedule
{
    public class ScheduleFragment : BaseFragment<ScheduleViewModel>, SwipeRefreshLayout.IOnRefreshListener,
        INavigator, IHostCapability, IAlert
    {
        /// <summary>
        /// Delay in milliseconds before the one-off recheck of sync status that follows an
        /// IsSyncing change.
        /// </summary>
        private const int LastCheckedTimeoutMs = 3000;

        private SwipeRefreshLayout _swipeContainer;
        private ScheduleAdapter _scheduleAdapter;
        private RecyclerView _recyclerView;
        private TextView _labelUsername;
        private TextView _labelDate;
        /// <summary>
        /// Makes ViewModel.Initialize run only on the first resume of this fragment instance, not
        /// on every return to the screen.
        /// </summary>
        private bool _viewModelInitialized;
        /// <summary>
        /// Null when no recheck is pending; it is replaced on every IsSyncing change and cleared by
        /// StopLastCheckedTimer.
        /// </summary>
        private Timer _lastCheckTimer;
        private ILogger _logger;

        public ScheduleFragment()
        {
            _logger = App.Container.Resolve<ILogger>();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // Hands this fragment, which implements INavigator, IHostCapability and IAlert, to the
            // view model so it can call back into it.
            ViewModel.RegisterHostCapability(this);
            ViewModel.TrackViewStartEvent();

            var layoutManager = new LinearLayoutManager(Context);
            var view = inflater.Inflate(Resource.Layout.fragment_schedule, container, false);
            _swipeContainer = view.FindViewById<SwipeRefreshLayout>(Resource.Id.srlSchedule);
            _swipeContainer.SetOnRefreshListener(this);
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.rvSchedule);
            _recyclerView.SetLayoutManager(layoutManager);
            // The adapter is kept in a field because UpdateList pushes every later data change
            // into it.
            _recyclerView.SetAdapter(_scheduleAdapter = new ScheduleAdapter(Context, ViewModel));
            _labelUsername = view.FindViewById<TextView>(Resource.Id.labelUserName);
            _labelDate = view.FindViewById<TextView>(Resource.Id.labelDate);
            // The labels are filled only here, so later changes to UsernameDisplay or DateDisplay
            // are not shown until the view is recreated.
            SetText();

            return view;
        }

        public override async void OnResume()
        {
            base.OnResume();
            if (!_viewModelInitialized)
            {
                ViewModel.Initialize();
                _viewModelInitialized = true;
            }

            // Skips starting a second refresh while one is running, but still updates sync status
            // and redraws the list.
            if (!ViewModel.IsRefreshing)
                await ViewModel.RefreshJobInstances(false);
            await ViewModel.UpdateSyncStatusAsync();
            UpdateList();
        }

        public override void OnPause()
        {
            base.OnPause();
            ViewModel.Unsubscribe();
            StopLastCheckedTimer();
        }

        public async void OnRefresh()
        {
            if (!ViewModel.IsRefreshing)
                await ViewModel.RefreshJobInstances(true);
            // Always clears the spinner, whether this call refreshed or another refresh was
            // already in progress.
            _swipeContainer.Refreshing = false;
        }

        public void ShowAlert(int id)
        {
            Activity.RunOnUiThread(() =>
            {
                // Drops the alert when the activity is finishing, the fragment is being removed or
                // it is not visible.
                if (Activity.IsFinishing || IsRemoving || !IsVisible)
                    return;

                // Ids not listed below show nothing.
                switch (id)
                {
                    case (int)Alerts.GeneralError:
                        global::Presentation.Droid.Alerts.AlertFactory.GetAlert(Context, GenericStrings.Error, GenericStrings.UnknownErrorRefreshingList, GenericStrings.Ok).Show();
                        break;
                    case (int)Alerts.NetworkError:
                        global::Presentation.Droid.Alerts.AlertFactory.GetAlert(Context, GenericStrings.Error, GenericStrings.NetworkError, GenericStrings.Ok).Show();
                        break;
                    case (int)Alerts.NetworkTimeout:
                        global::Presentation.Droid.Alerts.AlertFactory.GetAlert(Context, GenericStrings.Error, GenericStrings.NetworkTimeout, GenericStrings.Ok).Show();
                        break;
                    case (int)Alerts.Syncing:
                        global::Presentation.Droid.Alerts.AlertFactory.GetAlert(Context, GenericStrings.Error, GenericStrings.DataSyncInProgress, GenericStrings.Ok).Show();
                        break;
                    case (int)Alerts.NoTasksForScheduledJob:
                        global::Presentation.Droid.Alerts.AlertFactory.GetAlert(Context, GenericStrings.Error, ScheduleStrings.ScheduledJobNoTasks, GenericStrings.Ok).Show();
                        break;
                }
            });
        }

        public void Navigate<T>(object navigationObject = null) where T : BaseViewModel
        {
            // Only these two destinations are handled; any other view model type is silently
            // ignored.
            if (typeof(T) == typeof(JobDetailsViewModel))
            {
                // navigationObject is cast directly, so job-detail navigation expects a
                // JobDetailsNavigation.
                var intent = JobDetailsActivityNavigation.CreateNavigationIntent(ViewModel.AnalyticsScreenName, Activity, (JobDetailsNavigation)navigationObject);
                StartActivity(intent);
            }
            else if (typeof(T) == typeof(NewJobViewModel))
            {
                StartActivity(new Intent(Context, typeof(NewJobActivity)));
            }
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Activity.IsFinishing || IsRemoving)
                return;

            // Stopping before starting leaves at most one timer alive, so only the latest sync
            // change schedules a recheck.
            if (e.PropertyName == "IsSyncing")
            {
                StopLastCheckedTimer();
                StartLastCheckedTimer();
            }

            // UpdateList touches the adapter, so it is posted to the UI thread.
            if (e.PropertyName == "WorkSummaries" || e.PropertyName == "Suggestions" || 
                e.PropertyName == "ScheduledJobs" || e.PropertyName == "IsSyncing")
                Activity.RunOnUiThread(UpdateList);
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so list work is posted to
        /// the UI thread. Activity is null-checked because the fragment may have been detached by
        /// then. Both stop calls are guarded by the null check inside StopLastCheckedTimer, so
        /// whichever runs second does nothing.
        /// </summary>
        private async void LastCheckedTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            await ViewModel.UpdateSyncStatusAsync();
            Activity?.RunOnUiThread(() =>
            {
                UpdateList();
                StopLastCheckedTimer();
            });
            StopLastCheckedTimer();
        }

        private void StartLastCheckedTimer()
        {
            // Setting Enabled already starts the timer. Because the handler stops it, it fires
            // once even though AutoReset is left at its default.
            _lastCheckTimer = new Timer()
            {
                Interval = LastCheckedTimeoutMs,
                Enabled = true
            };
            _lastCheckTimer.Elapsed += LastCheckedTimerElapsed;
            _lastCheckTimer.Start();
        }

        private void StopLastCheckedTimer()
        {
            // Errors are logged, not thrown, because this runs from lifecycle methods and timer
            // callbacks.
            try
            {
                if (_lastCheckTimer != null)
                {
                    _lastCheckTimer.Elapsed -= LastCheckedTimerElapsed;
                    _lastCheckTimer.Stop();
                    _lastCheckTimer.Dispose();
                    _lastCheckTimer = null;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Sync timer stop error", e);
            }
        }

        /// <summary>
        /// Builds the sync banner state from the view model: whether to show it, a size text and
        /// whether syncing is active.
        /// </summary>
        private (bool ShowSync, string SyncCounterText, bool IsSyncing) SetupSyncingCounter()
        {
            var showSyncCounter = ViewModel.HasFilesAwaitingSync;
            var syncCounter = string.Empty;
            var isSyncing = ViewModel.IsSyncing;
            if (ViewModel.HasFilesAwaitingSync)
            {
                string[] sizes = {"B", "KB", "MB", "GB", "TB", "PB", "EB" };
                var size = ViewModel.FileSizeRemaining;
                var abs_bytes = Math.Abs(size);
                // Picks the unit as the floor of log base 1024. For example, 1536 bytes gives
                // 1.058, which floors to 1, so 1536/1024 = 1.5 and the text is "1.5KB". 5,000,000
                // bytes floors to 2, giving 4.8 and "4.8MB".
                int place = Convert.ToInt32(Math.Floor(Math.Log(abs_bytes, 1024)));
                var num = Math.Round(abs_bytes / Math.Pow(1024, place), 1);
                // The sign of the original size is applied back to the rounded magnitude.
                syncCounter = (Math.Sign(size) * num) + sizes[place];

                // The suffix depends on whether a sync is running (remaining) or waiting
                // (pending).
                if (isSyncing)
                {
                    isSyncing = true;
                    syncCounter += GenericStrings.DataRemaining;
                }
                else
                {
                    syncCounter += GenericStrings.DataPending;
                }
            }

            return (showSyncCounter, syncCounter, isSyncing);
        }

        private void UpdateList()
        {
            // Nothing reaches the adapter until the view model reports results, so the list keeps
            // its previous content until then.
            if (!ViewModel.HasResults)
                return;

            var workSuggestions = new System.Collections.Generic.List<Cyriro.Mobile.Models.WorkSummary.WorkflowSuggestionModel>();
            
            // Keeps the first suggestion for each WorkflowId; a null list becomes empty.
            var filteredSuggestions = ViewModel.Suggestions?
                    .DistinctBy(s => s.WorkflowId)
                    .ToList()
                ?? new System.Collections.Generic.List<Cyriro.Mobile.Models.WorkSummary.WorkflowSuggestionModel>();            

            var workScheduledJobs = ViewModel.ScheduledJobs ?? 
                new System.Collections.Generic.List<Cyriro.Mobile.Models.WorkSummary.WorkSummaryScheduledJobModel>();

            // When work summaries exist, suggestions are reduced further to one per Reason.
            if (ViewModel.WorkSummaries?.Count > 0)
            {
                filteredSuggestions = filteredSuggestions
                        .DistinctBy(s => s.Reason)
                        .ToList();
            }

            // At most six suggestions are shown.
            for (var i = 0; i < 6 && i < filteredSuggestions.Count; i++)
            {
                workSuggestions.Add(filteredSuggestions[i]);
            }

            var syncInfo = SetupSyncingCounter();
            _scheduleAdapter.UpdateSyncStatus(syncInfo.ShowSync, syncInfo.SyncCounterText, syncInfo.IsSyncing);
            // WorkSummaries is passed as it is and may be null, unlike suggestions and scheduled
            // jobs, which are replaced with empty lists.
            _scheduleAdapter.UpdateWorkSummaries(ViewModel.WorkSummaries);
            _scheduleAdapter.UpdateWorkSuggestions(workSuggestions);
            _scheduleAdapter.UpdateWorkScheduledJobs(workScheduledJobs);
        }

        private void SetText()
        {
            _labelUsername.Text = ViewModel.UsernameDisplay;
            _labelDate.Text = ViewModel.DateDisplay;
        }
    }
}
