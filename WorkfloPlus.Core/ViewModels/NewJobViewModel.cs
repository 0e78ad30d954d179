/*
 * Lists the workflows a job can be started from and opens the job details for a chosen row.
 * Initialize subscribes once, with an empty subscription list as the guard, and then loads;
 * download progress messages update the current rows in place through the controller, and job list
 * updates start a reload that is not awaited. Unsubscribe and Dispose drop the subscriptions, so a
 * later Initialize adds them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Models.WorkSummary;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.MessageTypes;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels
{
    /// <summary>
    /// The workflows a new job can be started from, one row each with its download state; a row
    /// opens the job details. The list follows download progress and job list updates between
    /// Initialize and Unsubscribe.
    /// </summary>
    public class NewJobViewModel : BaseViewModel, IWorkSummaryClickListener
    {
        private readonly IWorkSummaryController _workSummaryController;
        private readonly IEventMessenger _eventMessenger;
        private readonly ILogger _logger;
        /// <summary>
        /// Empty means not subscribed; Initialize checks the count so repeated calls don't
        /// subscribe twice.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        /// <summary>
        /// Starts empty rather than null, so row selection and progress updates work before the
        /// first load.
        /// </summary>
        private IList<WorkSummaryModel> _workSummaries = new List<WorkSummaryModel>();

        public NewJobViewModel(IAnalytics analytics, IAutoSignoutController autoSignoutController,
            IWorkSummaryController workSummaryController, IEventMessenger eventMessenger, ILogger logger)
            : base(analytics, autoSignoutController)
        {
            _workSummaryController = workSummaryController;
            _eventMessenger = eventMessenger;
            _logger = logger;
        }

        public override string AnalyticsScreenName => "NewJob";

        public IList<WorkSummaryModel> WorkSummaries
        {
            get => _workSummaries;
            private set => SetProperty(ref _workSummaries, value);
        }

        public async Task Initialize()
        {
            if (_subscriptions.Count == 0)
            {
                _subscriptions.Add(_eventMessenger.Subscribe<DownloadProgressMessage>(m =>
                    _workSummaryController.UpdateWorkSummariesForDownloadProgressMessage(WorkSummaries, m)));
                // The reload is discarded rather than awaited; LoadAsync logs its own errors.
                _subscriptions.Add(_eventMessenger.Subscribe<JobsUpdatedMessage>(m => _ = LoadAsync()));
            }

            await LoadAsync();
        }

        public void Unsubscribe()
        {
            _subscriptions.ForEach(s => s.Dispose());
            _subscriptions.Clear();
        }

        public void WorkSummaryItemSelected(int index)
        {
            // ElementAtOrDefault gives null for an index outside the list, e.g. -1 or the count,
            // so such a tap is ignored; taps during a load are ignored too.
            var workSummary = WorkSummaries.ElementAtOrDefault(index);
            if (IsBusy || workSummary == null)
                return;

            InvokeNavigate<JobDetailsViewModel>(new JobDetailsNavigation
            {
                JobId = workSummary.JobId,
                Metadata = new Dictionary<string, string>()
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Unsubscribe();

            base.Dispose(disposing);
        }

        private async Task LoadAsync()
        {
            IsBusy = true;
            try
            {
                var workSummaries = await _workSummaryController.GetWorkSummariesBasedOnJobModelAsync();
                // Availability and download state are filled in before the list is published, so
                // rows are never shown without them; on failure the old list stays.
                await _workSummaryController.PopulateWorkflowFileAvailabilityAndDownloadingStatusAsync(workSummaries);
                WorkSummaries = workSummaries;
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to load the workflows", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
