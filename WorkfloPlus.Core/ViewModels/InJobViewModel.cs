using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels
{
    /// <summary>
    /// Drives a job instance step by step through the job instance controller; each step shown is
    /// a new CurrentStepViewModel from the step view model factory. One navigation runs at a time.
    /// </summary>
    public class InJobViewModel : BaseViewModel, INextStepListener, ILinkedBarcodeLoopListener
    {
        public const int UnableToStartJobAlertId = 1;
        public const int InvalidInputAlertId = 2;
        public const int UnableToCompleteJobAlertId = 3;

        private const string FailPathConnectionType = "No";

        private readonly IJobInstanceController _jobInstanceController;
        private readonly IJobController _jobController;
        private readonly IStepViewModelFactory _stepViewModelFactory;
        private readonly IAppSettingsController _appSettingsController;
        private readonly ISyncController _syncController;
        private readonly IScheduledJobController _scheduledJobController;
        private readonly ISyncScheduledJobsService _syncScheduledJobsService;
        private readonly ILogger _logger;
        private BaseStepViewModel _currentStepViewModel;
        private string _workflowFolderPath;
        private string _shownAnswers;

        public override string AnalyticsScreenName => "InJob";

        public string JobInstanceName => _jobInstanceController.JobInstanceModel?.Name;

        public BaseStepViewModel CurrentStepViewModel
        {
            get => _currentStepViewModel;
            private set => SetProperty(ref _currentStepViewModel, value);
        }

        /// <summary>
        /// Position of the current step in the run, for the host's step counter.
        /// </summary>
        public int StepNumber => _jobInstanceController.CurrentStepModel?.StepNumber ?? 0;

        public bool IsLoopStep => CurrentStepViewModel is FormStepViewModel { IsLoopStep: true };

        public bool CanGoBack => _jobInstanceController.CurrentStepModel?.PreviousJobInstanceStepId != null
            || _jobInstanceController.CurrentStepModel?.LoopIteration > 1;

        /// <summary>
        /// The messages of the last failed validation, shown with InvalidInputAlertId.
        /// </summary>
        public string ValidationErrors { get; private set; }

        public InJobViewModel(IAnalytics analytics, IAutoSignoutController autoSignoutController,
            IJobInstanceController jobInstanceController, IJobController jobController,
            IStepViewModelFactory stepViewModelFactory, IAppSettingsController appSettingsController,
            ISyncController syncController, IScheduledJobController scheduledJobController,
            ISyncScheduledJobsService syncScheduledJobsService, ILogger logger) : base(analytics, autoSignoutController)
        {
            _jobInstanceController = jobInstanceController;
            _jobController = jobController;
            _stepViewModelFactory = stepViewModelFactory;
            _appSettingsController = appSettingsController;
            _syncController = syncController;
            _scheduledJobController = scheduledJobController;
            _syncScheduledJobsService = syncScheduledJobsService;
            _logger = logger;
        }

        /// <summary>
        /// Loads the job instance, starts it (first step) or resumes it (its open step) and shows
        /// that step; on failure the host gets UnableToStartJobAlertId.
        /// </summary>
        public async Task<bool> Initialize(Guid jobInstanceId)
        {
            IsBusy = true;
            try
            {
                if (await _jobInstanceController.Initialize(jobInstanceId)
                    && await _jobInstanceController.StartOrResumeJobInstance()
                    && _jobInstanceController.CurrentStep != null)
                {
                    var jobInstance = _jobInstanceController.JobInstanceModel;
                    _workflowFolderPath = _jobController.GetWorkflowFilePath(jobInstance.JobId, jobInstance.JobVersionId);
                    await ShowCurrentStepAsync();
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Unable to start JobInstanceId=[{jobInstanceId}]", ex);
            }
            finally
            {
                IsBusy = false;
            }

            InvokeShowAlert(UnableToStartJobAlertId);
            return false;
        }

        /// <summary>
        /// Validates and saves the current step, then shows the next one; past the last step the
        /// job is completed and the host navigates to the job complete screen.
        /// </summary>
        public Task GoToNextStepAsync(bool skipValidation = false)
        {
            return RunAsync(async () =>
            {
                if (!skipValidation && !Validate(CurrentStepViewModel))
                    return;

                if (await _jobInstanceController.NextStep(CurrentStepViewModel, IsUpdated()))
                {
                    await ShowCurrentStepAsync();
                }
                else if (await _jobInstanceController.CompleteJobInstanceAsync())
                {
                    await CompleteScheduledTaskAsync();
                    InvokeNavigate<JobCompleteViewModel>(_jobInstanceController.JobInstanceModel.JobInstanceId);
                }
                else
                {
                    InvokeShowAlert(UnableToCompleteJobAlertId);
                }
            });
        }

        /// <summary>
        /// Called by decision, selection and checklist steps; children of a form leave the moving
        /// on to the form.
        /// </summary>
        public Task GoToNextStepWhenNotInFormAsync(bool skipValidation = false)
        {
            return CurrentStepViewModel is FormStepViewModel ? Task.CompletedTask : GoToNextStepAsync(skipValidation);
        }

        /// <summary>
        /// Goes back one loop iteration, or to the step that led to this one.
        /// </summary>
        public Task GoToPreviousStepAsync()
        {
            return RunAsync(async () =>
            {
                var moved = IsLoopStep && _jobInstanceController.CurrentStepModel.LoopIteration > 1
                    ? await _jobInstanceController.PreviousLoopAsync((FormStepViewModel)CurrentStepViewModel)
                    : await _jobInstanceController.PreviousStep(CurrentStepViewModel);
                if (moved)
                    await ShowCurrentStepAsync();
            });
        }

        /// <summary>
        /// Saves this iteration of a loop form and shows the next one, a new one after the last.
        /// </summary>
        public Task NextLoopAsync()
        {
            return RunAsync(async () =>
            {
                if (IsLoopStep && Validate(CurrentStepViewModel))
                    await StartNextLoopAsync();
            });
        }

        /// <summary>
        /// A new barcode scanned in a loop form starts the next iteration, holding that barcode.
        /// </summary>
        public Task GoToNextLoop(string barcode)
        {
            return RunAsync(async () =>
            {
                await StartNextLoopAsync();
                (CurrentStepViewModel as FormStepViewModel)?.SetNewBarcodeOnNewLoop(barcode);
            });
        }

        /// <summary>
        /// Deletes the current loop iteration; the only iteration is cleared instead.
        /// </summary>
        public Task DeleteLoopAsync()
        {
            return RunAsync(async () =>
            {
                if (!IsLoopStep)
                    return;

                if (await _jobInstanceController.DeleteCurrentLoopStepAsync())
                    await ShowCurrentStepAsync();
                else
                    ((FormStepViewModel)CurrentStepViewModel).ClearForm();
            });
        }

        /// <summary>
        /// Notes edited on the notes screen; they are saved with the step when it is left.
        /// </summary>
        public void UpdateNotes(string notes)
        {
            if (CurrentStepViewModel != null)
                CurrentStepViewModel.Notes = notes;
        }

        /// <summary>
        /// Saves the open step and pauses the job, e.g. when the worker leaves it.
        /// </summary>
        public async Task<bool> PauseAsync()
        {
            return CurrentStepViewModel != null && await _jobInstanceController.Pause(CurrentStepViewModel);
        }

        /// <summary>
        /// Stops a running download of user data before the host hands over to another app.
        /// </summary>
        public void CancelInboundDataSync()
        {
            _syncController.CancelCurrentSyncOperation();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                CurrentStepViewModel?.Dispose();

            base.Dispose(disposing);
        }

        private async Task RunAsync(Func<Task> navigation)
        {
            if (IsBusy || CurrentStepViewModel == null)
                return;

            IsBusy = true;
            try
            {
                await navigation();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// A job run for a scheduled task completes that task, and its new state is posted to the
        /// server; a failure is logged (the job itself is complete).
        /// </summary>
        private async Task CompleteScheduledTaskAsync()
        {
            var jobInstance = _jobInstanceController.JobInstanceModel;
            if (string.IsNullOrEmpty(jobInstance.ScheduledJobId) || string.IsNullOrEmpty(jobInstance.ScheduledTaskId))
                return;

            try
            {
                await _scheduledJobController.CompleteScheduledTaskModelByClientIdAsync(jobInstance.JobInstanceId.ToString());
                await _syncScheduledJobsService.ScheduledTaskUpdated(jobInstance.JobInstanceId);
            }
            catch (Exception ex)
            {
                _logger.Error($"Unable to complete the scheduled task of JobInstanceId=[{jobInstance.JobInstanceId}]", ex);
            }
        }

        private async Task StartNextLoopAsync()
        {
            await _jobInstanceController.NextLoopAsync((FormStepViewModel)CurrentStepViewModel, IsUpdated());
            await ShowCurrentStepAsync();
        }

        private async Task ShowCurrentStepAsync()
        {
            var stepModel = _jobInstanceController.CurrentStepModel;
            var stepViewModel = _stepViewModelFactory.CreateStepViewModel(_jobInstanceController.CurrentStep,
                _jobInstanceController.JobInstanceModel, _jobInstanceController, this, stepModel, this,
                _appSettingsController);
            foreach (var step in StepAndChildren(stepViewModel))
                step.WorkflowFolderPath = _workflowFolderPath;

            if (stepViewModel is FormStepViewModel { IsLoopStep: true } form)
                form.SetCurrentAndTotalLoopIterations(stepModel.LoopIteration, await _jobInstanceController.GetTotalLoopIterationsAsync());

            var previous = CurrentStepViewModel;
            _shownAnswers = Answers(stepViewModel);
            CurrentStepViewModel = stepViewModel;
            previous?.Dispose();

            if (stepViewModel.HasWarningText && HasCapability(typeof(IStepWarningAlert)))
                ((IStepWarningAlert)_capabilities).ShowStepWarningAlert(stepViewModel.WarningText);
        }

        /// <summary>
        /// Checks the answers of the step (or of each form child). A failed answered step with a
        /// fail path goes on along it; otherwise the step stays, marked, and the host is alerted.
        /// </summary>
        private bool Validate(BaseStepViewModel stepViewModel)
        {
            var isForm = stepViewModel is FormStepViewModel;
            var errors = new List<string>();
            var failed = false;
            foreach (var step in StepAndChildren(stepViewModel).Skip(isForm ? 1 : 0))
            {
                var result = _jobInstanceController.ValidateStepValues(step.Step, step.Values, step.ValueResourceIds);
                step.ValidationFailed = !result.Success;
                failed |= !result.Success;
                errors.AddRange(result.Errors ?? new string[0]);
            }

            // A decision goes on along the connection of its first value, so it needs one.
            if (stepViewModel is DecisionStepViewModel && !(stepViewModel.Values?.Length > 0))
            {
                stepViewModel.ValidationFailed = failed = true;
                errors.Add("A value is required.");
            }

            var takesFailPath = !isForm && stepViewModel.Values?.Any(x => !string.IsNullOrWhiteSpace(x)) == true
                && stepViewModel.Step.ConnectionTypeList?.Contains(FailPathConnectionType) == true;
            if (!failed || takesFailPath)
                return true;

            ValidationErrors = string.Join(Environment.NewLine, errors);
            InvokeShowAlert(InvalidInputAlertId);
            return false;
        }

        /// <summary>
        /// A step already completed counts as updated when its answers or notes differ from those
        /// it was shown with, so the controller replaces what was recorded after it.
        /// </summary>
        private bool IsUpdated()
        {
            return _jobInstanceController.CurrentStepModel.StepStatus == JobInstanceStepStatus.Completed
                && Answers(CurrentStepViewModel) != _shownAnswers;
        }

        private static IEnumerable<IBaseStepViewModel> StepAndChildren(BaseStepViewModel stepViewModel)
        {
            return new IBaseStepViewModel[] { stepViewModel }
                .Concat((stepViewModel as FormStepViewModel)?.ChildStepViewModels ?? Enumerable.Empty<IBaseStepViewModel>());
        }

        private static string Answers(BaseStepViewModel stepViewModel)
        {
            return string.Join("\u001d", StepAndChildren(stepViewModel).Select(x =>
                string.Join("\u001f", x.Values ?? new string[0]) + "\u001e" +
                string.Join("\u001f", x.ValueResourceIds ?? new string[0]) + "\u001e" + x.Notes));
        }
    }
}
