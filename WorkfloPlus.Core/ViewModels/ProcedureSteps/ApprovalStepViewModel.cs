/*
 * Runs one approval step inside a job: it builds a request from the job instance, the workflow and
 * the step's recipients, sends it through the approval controller, and then polls the controller
 * for the decision in a background task. ApprovalStatus and ApprovalId are inherited from the base
 * step, so Initialize only fills a missing status and StartApprovalStatusCheckPolling can resume a
 * pending request later. Only one polling loop runs at a time: each start cancels the previous
 * token source first, and cancel, override and Dispose stop it. IsBusy keeps request and cancel
 * from overlapping, and every failure ends in one of the three numbered alerts.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Approval;
using Status = Cyriro.Mobile.Models.Approval.ApprovalStatus;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.LocalizationStrings.ApprovalStep;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    /// <summary>
    /// Approval step: OnHold until approval is requested from the step's recipients, Pending while
    /// the server is polled for the decision, then NotRequired (approved or overridden with a
    /// reason), which lets the job move on, or Rejected. A cancelled request goes back on hold.
    /// </summary>
    public class ApprovalStepViewModel : BaseStepViewModel
    {
        public const int AlertErrorRequestingApproval = 1;
        public const int AlertErrorCancellingRequest = 2;
        public const int AlertErrorCheckingStatus = 3;
        /// <summary>
        /// Metadata key under which OverrideApproval stores the user's reason.
        /// </summary>
        public const string OverrideReasonMetadataKey = "approvalOverrideReason";
        /// <summary>
        /// Delay between status checks; the first check runs at once.
        /// </summary>
        public static readonly TimeSpan PollingInterval = TimeSpan.FromSeconds(10);

        private readonly IApprovalStep _approvalStep;
        private readonly JobInstanceModel _jobInstanceModel;
        private readonly IApprovalController _approvalController;
        private readonly IJobController _jobController;
        private readonly ILogger _logger;
        /// <summary>
        /// Null when no polling loop is running; each loop gets its own token, so cancelling stops
        /// only that loop.
        /// </summary>
        private CancellationTokenSource _pollingCancellation;
        /// <summary>
        /// Latest approver comment from a status check, appended to the rejected text; it is held
        /// only in this field.
        /// </summary>
        private string _approverComment;

        public override string AnalyticsStepName => "ApprovalStep";

        public string RequestApprovalButtonText => ApprovalStepStrings.RequestApproval;
        public string CancelRequestButtonText => ApprovalStepStrings.CancelRequest;
        public string OverrideApprovalButtonText => ApprovalStepStrings.OverrideApproval;

        /// <summary>
        /// The unapproved layout covers OnHold, Pending and a null status; approved and rejected
        /// steps show their result instead.
        /// </summary>
        public bool ShowUnapprovedLayout => ApprovalStatus != Status.NotRequired && ApprovalStatus != Status.Rejected;
        /// <summary>
        /// Only an approval or an override lets the job move on; a rejection keeps Next disabled.
        /// </summary>
        public bool IsNextStepEnabled => ApprovalStatus == Status.NotRequired;

        public ApprovalStepViewModel(IApprovalStep approvalStep, JobInstanceStepModel jobInstanceStepModel,
            JobInstanceModel jobInstanceModel, IApprovalController approvalController, IJobController jobController, ILogger logger)
            : base(approvalStep, jobInstanceStepModel)
        {
            _approvalStep = approvalStep;
            _jobInstanceModel = jobInstanceModel;
            _approvalController = approvalController;
            _jobController = jobController;
            _logger = logger;
        }

        /// <summary>
        /// A step reached for the first time waits on hold for its request.
        /// </summary>
        public void Initialize()
        {
            if (ApprovalStatus == null)
                ApprovalStatus = Status.OnHold;
        }

        public string GetStatusText()
        {
            // OnHold and a null status both fall to the default required text.
            switch (ApprovalStatus)
            {
                case Status.Pending:
                    return ApprovalStepStrings.StatusPending;
                case Status.NotRequired:
                    return ApprovalStepStrings.StatusApproved;
                case Status.Rejected:
                    // E.g. an approver comment "needs photo" gives the rejected text, a colon and
                    // the comment; a null or empty comment gives the bare text.
                    return string.IsNullOrEmpty(_approverComment) ? ApprovalStepStrings.StatusRejected : $"{ApprovalStepStrings.StatusRejected}: {_approverComment}";
                default:
                    return ApprovalStepStrings.StatusRequired;
            }
        }

        /// <summary>
        /// Sends the step to its recipients (a comma or semicolon separated list) and starts
        /// waiting for the decision.
        /// </summary>
        public async Task RequestApprovalAsync()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // The workflow is loaded only for its name; if none is found, WorkflowTitle is
                // sent as null.
                var job = await _jobController.GetJobByJobIdAsync(_jobInstanceModel.JobId, _jobInstanceModel.JobVersionId);
                var result = await _approvalController.RequestApprovalAsync(new ApprovalRequest
                {
                    JobId = _jobInstanceModel.JobInstanceId.ToString(),
                    JobTitle = _jobInstanceModel.Name,
                    Recipients = (_approvalStep.Recipients ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => x.Trim()).Where(x => x.Length > 0).ToArray(),
                    StepId = Id.ToString(),
                    StepTitle = Title,
                    StepDescription = Description,
                    WorkflowId = _jobInstanceModel.JobId.ToString(),
                    WorkflowTitle = job?.Name
                }, CancellationToken.None);

                // A failed call and a success without a body both count as failure, and the status
                // is left as it was.
                if (!result.WasSuccessful || result.Result == null)
                {
                    InvokeShowAlert(AlertErrorRequestingApproval);
                    return;
                }

                // The id is stored before Pending so polling, which needs both, can start right
                // after.
                ApprovalId = result.Result.ApprovalId;
                ApprovalStatus = Status.Pending;
                StartApprovalStatusCheckPolling();
            }
            catch (Exception ex)
            {
                _logger.Error("Approval request failed", ex);
                InvokeShowAlert(AlertErrorRequestingApproval);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task CancelApprovalRequestAsync()
        {
            if (IsBusy || ApprovalId == null)
                return;

            IsBusy = true;
            try
            {
                // Polling stops before the cancel call so a decision arriving meanwhile cannot
                // change the status; on an unsuccessful result it is restarted and, with the
                // status still Pending, resumes.
                StopApprovalStatusCheckPolling();
                var result = await _approvalController.CancelApprovalRequestAsync(_jobInstanceModel.JobInstanceId, ApprovalId.Value, CancellationToken.None);
                if (!result.WasSuccessful)
                {
                    InvokeShowAlert(AlertErrorCancellingRequest);
                    StartApprovalStatusCheckPolling();
                    return;
                }

                // With the id cleared, starting polling does nothing until a new request is made.
                ApprovalId = null;
                ApprovalStatus = Status.OnHold;
            }
            catch (Exception ex)
            {
                _logger.Error("Cancelling the approval request failed", ex);
                InvokeShowAlert(AlertErrorCancellingRequest);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Goes on without the approval; the reason is kept in the step's metadata.
        /// </summary>
        public void OverrideApproval(string reason)
        {
            // Stops polling first so a late decision cannot overwrite the override.
            StopApprovalStatusCheckPolling();
            // Overwrites any earlier reason under the same key.
            Metadata[OverrideReasonMetadataKey] = reason;
            ApprovalStatus = Status.NotRequired;
        }

        /// <summary>
        /// Checks a pending request now and then every PollingInterval until it is decided or
        /// cancelled; a failed check stops the polling and raises the retry alert.
        /// </summary>
        public void StartApprovalStatusCheckPolling()
        {
            StopApprovalStatusCheckPolling();
            // Only a pending request with an id is polled; otherwise the call just stops any
            // running loop.
            if (ApprovalStatus != Status.Pending || ApprovalId == null)
                return;

            _pollingCancellation = new CancellationTokenSource();
            // Not awaited: the loop runs in the background and reports only through the status,
            // the comment and alerts.
            _ = PollApprovalStatusAsync(ApprovalId.Value, _pollingCancellation.Token);
        }

        public void StopApprovalStatusCheckPolling()
        {
            _pollingCancellation?.Cancel();
            _pollingCancellation = null;
        }

        protected override void Dispose(bool disposing)
        {
            // Cancels the loop whatever the value of disposing, so no check runs after disposal.
            StopApprovalStatusCheckPolling();
            base.Dispose(disposing);
        }

        private async Task PollApprovalStatusAsync(Guid approvalId, CancellationToken cancellationToken)
        {
            try
            {
                // Each pass makes one check; the loop ends on cancellation, a decision, a
                // cancelled request or a failed check.
                while (!cancellationToken.IsCancellationRequested)
                {
                    var result = await _approvalController.GetApprovalStatusAsync(_jobInstanceModel.JobInstanceId, approvalId, cancellationToken);
                    // A result that arrives after cancellation is dropped rather than applied.
                    cancellationToken.ThrowIfCancellationRequested();
                    if (!result.WasSuccessful || result.Result == null)
                    {
                        InvokeShowAlert(AlertErrorCheckingStatus);
                        return;
                    }

                    var response = result.Result;
                    // Stored before the branches so a rejection shows the comment from the same
                    // response.
                    _approverComment = response.ApproverComment;
                    // Cancelled on the server side: the step goes back on hold with no id, as
                    // after CancelApprovalRequestAsync.
                    if (response.Cancelled)
                    {
                        ApprovalId = null;
                        ApprovalStatus = Status.OnHold;
                        return;
                    }

                    if (response.ApprovalDecision != null)
                    {
                        // True approves and gives NotRequired, false gives Rejected.
                        ApprovalStatus = response.ApprovalDecision.Value ? Status.NotRequired : Status.Rejected;
                        return;
                    }

                    await Task.Delay(PollingInterval, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                _logger.Error("Checking the approval status failed", ex);
                InvokeShowAlert(AlertErrorCheckingStatus);
            }
        }
    }
}
