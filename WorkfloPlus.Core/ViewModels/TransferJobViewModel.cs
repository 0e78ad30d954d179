/*
 * Initialize must run first to set the job instance id and the user list. TransferJob records the
 * chosen user and requests the confirmation alert, and ConfirmTransferJobAsync then sends
 * AssignJob for that user. IsBusy blocks both entry points while a request is out. A thrown error
 * is treated as a failed status, and success is recorded as an analytics event keyed by the job
 * instance id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Models;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

namespace WorkfloPlus.Core.ViewModels
{
    /// <summary>
    /// Hands a job instance to another user of its workflow: a pick asks for confirmation, and a
    /// confirmed transfer ends the screen (navigation to the schedule) or offers a retry.
    /// </summary>
    public class TransferJobViewModel : BaseViewModel
    {
        public const int ConfirmTransferAlertId = 1;
        public const int TransferFailedAlertId = 2;

        private const string AnalyticsJobTransferred = "JobTransferredEvent";

        private readonly IJobInstanceController _jobInstanceController;
        private readonly ILogger _logger;
        private Guid _jobInstanceId;
        private User _selectedUser;

        public TransferJobViewModel(IAnalytics analytics, IAutoSignoutController autoSignoutController,
            IJobInstanceController jobInstanceController, ILogger logger) : base(analytics, autoSignoutController)
        {
            _jobInstanceController = jobInstanceController;
            _logger = logger;
        }

        public override string AnalyticsScreenName => "TransferJob";

        public IList<User> Users { get; private set; } = new List<User>();

        public User SelectedUser
        {
            get => _selectedUser;
            private set => SetProperty(ref _selectedUser, value);
        }

        public void Initialize(Guid jobInstanceId, IList<User> users)
        {
            _jobInstanceId = jobInstanceId;
            // A null list becomes an empty one, so views can enumerate Users without a null check;
            // Users is replaced without raising PropertyChanged.
            Users = users ?? new List<User>();
        }

        public void TransferJob(User user)
        {
            if (IsBusy || user == null)
                return;

            SelectedUser = user;
            InvokeShowAlert(ConfirmTransferAlertId);
        }

        public async Task ConfirmTransferJobAsync()
        {
            if (IsBusy || SelectedUser == null)
                return;

            // Starting as RequestFailed means an exception, which leaves status unassigned by the
            // call, still ends in the failure alert.
            var status = WebCallSuccessStatus.RequestFailed;
            IsBusy = true;
            try
            {
                status = await _jobInstanceController.AssignJob(_jobInstanceId, SelectedUser.UserId);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to transfer JobInstanceId=[{_jobInstanceId}]", ex);
            }
            finally
            {
                IsBusy = false;
            }

            // Any status other than Success shows TransferFailedAlertId, including the default
            // left by an exception. SelectedUser stays set, so confirming again retries the same
            // user.
            if (status != WebCallSuccessStatus.Success)
            {
                InvokeShowAlert(TransferFailedAlertId);
                return;
            }

            // The event is tracked only after a successful assignment, and before navigating away.
            TrackEvent(AnalyticsJobTransferred, new Dictionary<string, string> { { "JobInstanceId", _jobInstanceId.ToString() } });
            InvokeNavigate<ScheduleViewModel>();
        }
    }
}
