/*
 * Drives one job instance through the steps of a workflow loaded from an XML file, keeping the
 * workflow step object (CurrentStep) and its stored record (CurrentStepModel) in line with each
 * other. Initialize must run first: it loads the job instance record and the procedure, and for an
 * active or paused job it restores the open step. StartOrResumeJobInstance then either starts at
 * the first step or resumes the open one. Navigation methods save the view's answers, complete or
 * cancel step records, ask the procedure for the following step, start or reuse a record, and
 * reload the completed-step list. Each change to the job or a step is followed by a call to the
 * sync service, and newly referenced resources are recorded and, when their file is on the device,
 * queued for upload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.DateTimeProvider;
using Cyriro.Mobile.Application.Support.Error;
using Cyriro.Mobile.Application.Support.Error.Exception;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Externals.ProcedureProProxy;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Checklist;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.FormStep;
using Cyriro.Mobile.Models;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Report;
using Cyriro.Mobile.Models.Resource;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Extensions;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.DynamicUrl.DataContracts;
using WorkfloPlus.Core.WebApi.Settings.DataContracts;

namespace WorkfloPlus.Core.Controllers
{
    /// <summary>
    /// Holds the state of one job instance. Initialize sets JobInstanceModel and the procedure, and
    /// the navigation methods read and replace JobInstanceModel, CurrentStep, CurrentStepModel and
    /// PreviousStepModels. Most members dereference these without null checks, so Initialize has to
    /// run before any of them, and StartOrResumeJobInstance before any step navigation.
    /// </summary>
    public class JobInstanceController : IJobInstanceController
    {
        /// <summary>
        /// The workflow parsed in Initialize. It resolves step ids to step objects, picks the next,
        /// fail or resolve path, validates values and reports the last step. It stays null when the
        /// XML fails to load.
        /// </summary>
        private IProcedure _procedure;
        /// <summary>
        /// Replaced with a new source on each ViewReportAsync call, so CancelReportViewing always
        /// targets the most recent download. After a download ends, the field still points at that
        /// finished source.
        /// </summary>
        private CancellationTokenSource _viewReportCancellationToken;
        private readonly IProcedureProService _procedureProService;
        private readonly IJobInstanceService _jobInstanceService;
        private readonly IStepService _stepService;
        private readonly ISettingsService _settingsService;
        private readonly ISyncJobInstanceService _syncJobInstanceService;
        private readonly ISyncWorkflowFileService _syncWorkflowFileService;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly IReportService _reportService;
        private readonly ILogger _logger;
        private readonly IAppState _appState;
        private readonly IAnalytics _analytics;
        private readonly IResourceService _resourceService;
        private readonly ISyncResourceService _syncResourceService;
        private readonly ICollectionDataService _collectionDataService;

        /// <summary>
        /// Reassigned from the record returned by every service call that changes the job (resume,
        /// pause, complete, abandon, last-updated date), so status checks read the stored state
        /// rather than a stale copy.
        /// </summary>
        public JobInstanceModel JobInstanceModel { get; private set; }
        /// <summary>
        /// The workflow definition of the step being shown. NextStep sets it to null when no steps
        /// remain, and CompleteJobInstanceAsync requires that null.
        /// </summary>
        public IStepBase CurrentStep { get; private set; }
        /// <summary>
        /// The stored record for the step being shown: values, status, step number, loop iteration
        /// and previous-step link. The loop methods replace only this record and leave CurrentStep
        /// as it is.
        /// </summary>
        public JobInstanceStepModel CurrentStepModel { get; private set; }
        /// <summary>
        /// Completed step records for the job, reloaded after each navigation. They feed the
        /// template job model and PreviousStepModel.
        /// </summary>
        public IList<JobInstanceStepModel> PreviousStepModels { get; private set; }

        /// <summary>
        /// Finds the completed record that the current one was reached from, using the link stored
        /// on the current record. Returns null when the list is not loaded, when there is no link,
        /// or when no record matches.
        /// </summary>
        public JobInstanceStepModel PreviousStepModel =>
            PreviousStepModels?.Where(x => x.JobInstanceStepId == CurrentStepModel.PreviousJobInstanceStepId)
                .FirstOrDefault();

        /// <summary>
        /// These settings are read through to the settings service on every access, so they reflect
        /// any change made after construction.
        /// </summary>
        public RequirementLevel GoBackRequirement => _settingsService.GoBackReason;
        public bool EnableJobNaming => _settingsService.EnableJobNaming;
        public bool DisableJobRestart => _settingsService.DisableJobRestart;
        public bool RequiresAbandonReason => _settingsService.RequiresAbandonReason;
        public int WorkflowUpdateLapsedTime => _settingsService.WorkflowUpdateLapsedTime;

        /// <summary>
        /// Only stores the services; nothing is loaded until Initialize is called.
        /// </summary>
        public JobInstanceController(IProcedureProService procedureProService, IJobInstanceService jobInstanceService,
            IDateTimeProvider dateTimeProvider, IStepService stepService, ISettingsService settingsService,
            IReportService reportService, ISyncJobInstanceService syncJobInstanceService, ILogger logger,
            IAppState appState, ISyncWorkflowFileService syncWorkflowFileService, IAnalytics analytics,
            IResourceService resourceService, ISyncResourceService syncResourceService,
            ICollectionDataService collectionDataService)
        {
            _procedureProService = procedureProService;
            _jobInstanceService = jobInstanceService;
            _stepService = stepService;
            _settingsService = settingsService;
            _syncJobInstanceService = syncJobInstanceService;
            _dateTimeProvider = dateTimeProvider;
            _reportService = reportService;
            _logger = logger;
            _appState = appState;
            _syncWorkflowFileService = syncWorkflowFileService;
            _analytics = analytics;
            _resourceService = resourceService;
            _syncResourceService = syncResourceService;
            _collectionDataService = collectionDataService;
        }

        /// <summary>
        /// Returns false only when the job is active or paused and the workflow loaded, but no
        /// in-progress step record exists. A job instance that cannot be found throws. A workflow
        /// that fails to load is only logged: Initialize still returns true and leaves _procedure
        /// null.
        /// </summary>
        public async Task<bool> Initialize(Guid jobInstanceId)
        {
            Throw.IfNullOrEmptyGuid(jobInstanceId, "Invalid JobInstanceId");
            var initialized = false;
            _logger.Info($"Initializing for JobInstanceId=[{jobInstanceId}]");
            JobInstanceModel = await _jobInstanceService.GetJobInstanceByJobInstanceIdAsync(jobInstanceId);
            if (JobInstanceModel == null)
            {
                _logger.Error($"Failed to load JobInstanceId=[{jobInstanceId}] from the repository");
                throw new WorkfloPlusException("Failed to load JobInstance");
            }

            _logger.Info(
                $"Loading workflow for {JobInstanceModel?.Name} JobInstanceId=[{JobInstanceModel?.JobInstanceId} JobId=[{JobInstanceModel?.JobId}] JobVersionId=[{JobInstanceModel?.JobVersionId}]");
            // The file is located by both job id and version id, so the steps come from the
            // workflow version this instance was created against, even if a newer version exists.
            var xmlFilePath =
                _syncWorkflowFileService.GetWorkflowXmlFilePath(JobInstanceModel.JobId, JobInstanceModel.JobVersionId);
            _procedure = _procedureProService.LoadProcedure(xmlFilePath);
            if (_procedure == null)
            {
                _logger.Error(
                    $"Failed to load workflow xml for JobId=[{JobInstanceModel?.JobId}] JobVersionId=[{JobInstanceModel?.JobVersionId}]");
            }

            // Only active or paused instances have an open step to restore. Not-started instances
            // get their first step in StartOrResumeJobInstance, and completed or abandoned ones
            // have none.
            if (_procedure != null &&
                (JobInstanceModel.Status == JobInstanceStatus.Active ||
                JobInstanceModel.Status == JobInstanceStatus.Paused))
            {
                var step = await _stepService.GetCurrentStepAsync(jobInstanceId);
                var previousSteps = await _stepService.GetCompletedStepsAsync(jobInstanceId);
                if (step != null)
                {
                    CurrentStepModel = step;
                    // PreviousStepModels is set before building the template job model below,
                    // because GetProcedureProJobModel merges earlier answers from it into the
                    // model that SetStep uses.
                    PreviousStepModels = previousSteps;
                    CurrentStep = _procedure.SetStep(step.StepId, await GetProcedureProJobModel(),
                        _collectionDataService);
                    // Both helpers test the type of CurrentStep, so they must run after SetStep
                    // has assigned it. They attach child records and checklist checks to
                    // CurrentStepModel.
                    await GetChildStepsIfFormStep();
                    await GetChecklistChecksIfChecklistStep();
                    initialized = true;
                }
                else
                {
                    _logger.Error($"Failed to load InProgress step for JobInstanceId=[{JobInstanceModel?.JobInstanceId}]");
                }
            }
            else
            {
                // No open steps - this is valid for an unstarted workflow
                // Or a completed/abandoned job instance
                initialized = true;
            }

            return initialized;
        }

        /// <summary>
        /// Returns true when the refreshed job record is Active, and throws for abandoned or
        /// completed jobs. A resume relies on Initialize having loaded CurrentStepModel, because it
        /// resumes that record's id.
        /// </summary>
        public async Task<bool> StartOrResumeJobInstance()
        {
            // The checks use the status loaded by Initialize; the refreshed status only arrives
            // from ResumeJobInstanceAsync below.
            if (JobInstanceModel.Status == JobInstanceStatus.Abandoned ||
                JobInstanceModel.Status == JobInstanceStatus.Completed)
            {
                _logger.Error(
                    $"JobInstanceId=[{JobInstanceModel?.JobInstanceId}] cannot be started or resumed from JobInstanceStatus=[{JobInstanceModel?.Status}]");
                throw new JobInstanceException($"Cannot start an Abandoned or Completed JobInstance", JobInstanceModel);
            }

            _logger.Info(
                $"Starting/resuming JobInstanceId=[{JobInstanceModel?.JobInstanceId}] from JobInstanceStatus=[{JobInstanceModel?.Status}]");

            // We need to start the step when navigating forward, and resume step when going backwards and forwards
            var isNewJob = JobInstanceModel.Status == JobInstanceStatus.NotStarted;
            // This replaces JobInstanceModel, which is why the NotStarted test had to be captured
            // from the old status beforehand.
            JobInstanceModel = await _jobInstanceService.ResumeJobInstanceAsync(JobInstanceModel.JobInstanceId);
            if (isNewJob)
            {
                _logger.Info($"Starting JobInstanceId=[{JobInstanceModel?.JobInstanceId}] " +
                    $"JobId=[{JobInstanceModel?.JobId}] JobVersionId=[{JobInstanceModel?.JobVersionId}] from first step");
                // At this point PreviousStepModels is still null, so the template model gets an
                // empty list of earlier steps.
                CurrentStep = _procedure.GetFirstStep(await GetProcedureProJobModel(), _collectionDataService);
                if (CurrentStep == null)
                {
                    _logger.Error($"Failed to load first step from workflow xml for JobInstanceId=[{JobInstanceModel?.JobInstanceId}] " +
                        $"JobId=[{JobInstanceModel?.JobId}] JobVersionId=[{JobInstanceModel?.JobVersionId}]");
                }
                
                // The first record gets step number 1. Unlike the later calls in NextStep, it is
                // started without a previous-step id.
                var nextStep = await _stepService.StartAsync(JobInstanceModel.JobInstanceId, CurrentStep, 1);
                CurrentStepModel = nextStep;
                // Reloaded after the step has started so the list matches what was just written.
                PreviousStepModels = await _stepService.GetCompletedStepsAsync(JobInstanceModel.JobInstanceId);
                if (CurrentStepModel == null)
                {
                    _logger.Error($"Failed to start first StepId=[{CurrentStep?.StepId}] from workflow xml " +
                        $"for JobInstanceId=[{JobInstanceModel?.JobInstanceId}] " +
                        $"JobId=[{JobInstanceModel?.JobId}] JobVersionId=[{JobInstanceModel?.JobVersionId}]");
                }

                // The created event is sent only for a job that had not started; resumed jobs send
                // the resumed event instead.
                await _syncJobInstanceService.JobInstanceCreated(JobInstanceModel.JobInstanceId);
            }
            else
            {
                _logger.Info($"Resuming JobInstanceId=[{JobInstanceModel?.JobInstanceId}] " +
                    $"JobId=[{JobInstanceModel?.JobId}] JobVersionId=[{JobInstanceModel?.JobVersionId}] " +
                    $"from StepId=[{CurrentStepModel?.StepId}] with JobInstanceStepId=[{CurrentStepModel?.JobInstanceStepId}]");
                await _stepService.ResumeStepAsync(CurrentStepModel.JobInstanceStepId);
                await _syncJobInstanceService.JobInstanceResumed(JobInstanceModel.JobInstanceId);
            }

            // The caller learns from the refreshed record whether the job is now running, not from
            // the earlier status.
            return JobInstanceModel.Status == JobInstanceStatus.Active;
        }

        /// <summary>
        /// The validation rules come from the workflow, so this needs _procedure from Initialize.
        /// </summary>
        public ProcedureValidationResult ValidateStepValues(IStepBase stepToValidate, string[] values, string[] valueResourceIds)
        {
            return _procedure.ValidateStepValues(stepToValidate, values, valueResourceIds);
        }

        /// <summary>
        /// Saves and completes the current step, asks the workflow for the following one, and
        /// starts or reuses its record. Returns false when the workflow has no further step;
        /// CurrentStep is then null so the job can be completed. isUpdated means the user changed a
        /// step already passed: later steps are cancelled and, outside a loop, the current record
        /// is replaced by a new in-progress one before it is completed.
        /// </summary>
        public async Task<bool> NextStep(BaseStepViewModel baseStep, bool isUpdated = false)
        {
            _logger.Info(
                $"Navigating to next step from JobInstanceStep=[{CurrentStepModel?.JobInstanceStepId}] StepId=[{CurrentStepModel?.StepId}] isUpdated =[{isUpdated}]");
            if (isUpdated)
            {
                // Inside a loop, the existing record is kept and only the later records are
                // cancelled. Outside a loop, the fresh in-progress record created by the helper is
                // completed by the block below.
                if (CurrentStepModel.LoopIteration != null)
                {
                    // We have to update the current step even for loops so that the response gets sync'd
                    await SaveStepData(baseStep);
                    var cancelledStepIds =
                        await _stepService.CancelForwardStepsAsync(CurrentStepModel.JobInstanceStepId);
                    _logger.Info($"cancelledStepIds=[{string.Join(", ", cancelledStepIds)}]");
                    // The last-updated date and the cancel event are sent only when something was
                    // actually cancelled.
                    if (cancelledStepIds.Any())
                    {
                        JobInstanceModel = await _jobInstanceService.SetLastUpdatedDateAsync(JobInstanceModel.JobInstanceId,
                            _dateTimeProvider.GetCurrentDateTime());
                        await _syncJobInstanceService.StepsCancelled(CurrentStepModel.JobInstanceId);
                    }
                }
                else
                {
                    await CancelCurrentAndForwardStepsAndCreateNewStep(baseStep);
                }
            }

            // Only in-progress records are saved and completed. A completed step revisited with
            // Back and left unedited skips this block and passes straight on.
            if (CurrentStepModel.StepStatus == JobInstanceStepStatus.InProgress)
            {
                await SaveStepData(baseStep);
                _logger.Info(
                    $"Completing JobInstanceStepId=[{CurrentStepModel?.JobInstanceStepId}] StepId=[{CurrentStepModel?.StepId}]");
                await _stepService.CompleteAsync(CurrentStepModel.JobInstanceStepId);
                JobInstanceModel = await _jobInstanceService.SetLastUpdatedDateAsync(JobInstanceModel.JobInstanceId,
                    _dateTimeProvider.GetCurrentDateTime());
                await _syncJobInstanceService.StepCompleted(CurrentStepModel.JobInstanceStepId);
            }

            // Captured before CurrentStepModel is replaced, so the next record can be linked back
            // to this one.
            var previousStepId = CurrentStepModel.JobInstanceStepId;
            // Reloaded so the step just completed is included in the data used to choose the next
            // step.
            PreviousStepModels = await _stepService.GetCompletedStepsAsync(JobInstanceModel.JobInstanceId);
            // The view's values are passed in so conditions for the next step see the answers just
            // entered.
            var jobModel = await GetProcedureProJobModel(baseStep.Values);
            IStepBase nextStep;
            // Order of cases: a decision step routes on its chosen value; a checklist with no
            // values takes its resolve path; a failed validation takes the fail path; everything
            // else follows the default next step. A decision step is routed by value even when
            // ValidationFailed is set.
            if (baseStep is DecisionStepViewModel)
            {
                // Values[0] holds the chosen option, so a decision step needs at least one value
                // here.
                nextStep = _procedure.GetNextStep(CurrentStep, baseStep.Values[0], jobModel, _collectionDataService);
            }
            else if (baseStep is ChecklistStepViewModel && (baseStep.Values == null || baseStep.Values.Length == 0))
            {
                nextStep = _procedure.GetResolvePathStep(CurrentStep, jobModel, _collectionDataService);
            }
            else if (baseStep.ValidationFailed)
            {
                nextStep = _procedure.GetFailPathStep(CurrentStep, jobModel, _collectionDataService);
            }
            else
            {
                nextStep = _procedure.GetNextStep(CurrentStep, jobModel, _collectionDataService);
            }

            // Either signal ends the job. When IsLastStep is true, that wins even if a next step
            // came back; when the next step is null, that also ends it.
            var noMoreSteps = _procedure.IsLastStep(CurrentStep) || nextStep == null;
            if (noMoreSteps && nextStep != null)
            {
                _logger.Warn(
                    $"ProcedureProProxy IsLastStep() returned true but GetNextStep() returned StepId=[{nextStep.StepId}] - Assuming there are no more steps");
            }

            if (noMoreSteps)
            {
                _logger.Info($"No more steps for JobInstanceId=[{CurrentStepModel?.JobInstanceId}]");
                // A null CurrentStep is the state CompleteJobInstanceAsync requires, and it makes
                // this method return false.
                CurrentStep = null;
            }
            else
            {
                CurrentStep = nextStep;
                _logger.Info(
                    $"Next step for JobInstanceId=[{CurrentStepModel?.JobInstanceId}] is StepId=[{CurrentStep?.StepId}]");
                // Looks for an existing record of that step at the next step number. Moving
                // forward again over steps already visited then reuses their records instead of
                // creating duplicates.
                var nextJobInstanceStepModel = await _stepService.GetLatestStepAsync(CurrentStep.StepId,
                    JobInstanceModel.JobInstanceId,
                    CurrentStepModel.StepNumber + 1);
                var childStepsLoaded = false;
                // A loop form step with no record at that number may have had its iterations
                // cancelled by an earlier edit. The step service can rebuild them, linked to the
                // step just left.
                if (nextJobInstanceStepModel == null && CurrentStep is IFormStep { IsLoopStep: true })
                {
                    // Check if this is a loop step whose cancelled loop steps need to be recreated
                    var newStepLoopModel = await _stepService.CheckForCancelledLoopStepsAndRecreateAsync(CurrentStep.StepId,
                        JobInstanceModel.JobInstanceId,
                        CurrentStepModel.StepNumber + 1, previousStepId);
                    if (newStepLoopModel != null)
                    {
                        nextJobInstanceStepModel = newStepLoopModel;
                    }
                }
                else if (nextJobInstanceStepModel?.StepStatus == JobInstanceStepStatus.Cancelled
                    && CurrentStep is IFormStep)
                {
                    // Set ChildStepId to empty for the ChildStepModels of the cancelled step
                    var childStepModels = await _stepService.GetChildStepsAsync(nextJobInstanceStepModel.JobInstanceStepId);
                    foreach (var childStepModel in childStepModels)
                    {
                        childStepModel.ChildStepId = Guid.Empty;
                    }

                    nextJobInstanceStepModel.ChildStepModels = childStepModels;
                    // Stops GetChildStepsIfFormStep below from replacing these copied children
                    // with the child list stored for the new record.
                    childStepsLoaded = true;
                }
                
                // InProgress or Completed records are reused as they are. A Cancelled record is
                // replaced by a new one pre-filled with its values, notes, resources, approval and
                // children. With no record, a fresh step numbered one past the current step is
                // started. Any other status leaves CurrentStepModel on the record just completed.
                switch (nextJobInstanceStepModel?.StepStatus)
                {
                    case JobInstanceStepStatus.InProgress:
                    case JobInstanceStepStatus.Completed:
                        CurrentStepModel = nextJobInstanceStepModel;
                        break;
                    case JobInstanceStepStatus.Cancelled:
                        // Uses the step number stored on the cancelled record and links the new
                        // record to the step just left.
                        CurrentStepModel = await _stepService.StartAsync(JobInstanceModel.JobInstanceId, CurrentStep, nextJobInstanceStepModel.StepNumber, previousStepId);
                        _logger.Info($"StepId=[{CurrentStep?.StepId}] has previously been completed/cancelled on JobInstanceId=[{JobInstanceModel?.JobInstanceId}] - Pre-populating with last entered values");
                        CurrentStepModel.Values = nextJobInstanceStepModel.Values;
                        CurrentStepModel.Notes = nextJobInstanceStepModel.Notes;
                        CurrentStepModel.ValueResourceIds = nextJobInstanceStepModel.ValueResourceIds;
                        CurrentStepModel.ApprovalId = nextJobInstanceStepModel.ApprovalId;
                        CurrentStepModel.ApprovalStatus = nextJobInstanceStepModel.ApprovalStatus;
                        CurrentStepModel.ChildStepModels = nextJobInstanceStepModel.ChildStepModels;
                        break;
                    case null:
                        CurrentStepModel =
                            await _stepService.StartAsync(JobInstanceModel.JobInstanceId, CurrentStep,
                                CurrentStepModel.StepNumber + 1, previousStepId);
                        break;
                }

                if (!childStepsLoaded)
                {
                    await GetChildStepsIfFormStep();
                }

                // Checklist checks are reloaded even when children were copied, since they come
                // from every record of this step, not from child records.
                await GetChecklistChecksIfChecklistStep();
                if (CurrentStepModel != null)
                {
                    _logger.Info(
                        $"Started JobInstanceStepId=[{CurrentStepModel?.JobInstanceStepId}] StepId=[{CurrentStep?.StepId}] for JobInstanceId=[{JobInstanceModel?.JobInstanceId}]");
                }
                else
                {
                    _logger.Error(
                        $"Failed to start StepId=[{CurrentStep?.StepId}] for JobInstanceId=[{JobInstanceModel?.JobInstanceId}]");
                }

                // Runs only when a step follows. A finished workflow sends no event here and
                // leaves that to CompleteJobInstanceAsync.
                JobInstanceModel = await _jobInstanceService.SetLastUpdatedDateAsync(JobInstanceModel.JobInstanceId,
                    _dateTimeProvider.GetCurrentDateTime());
                await _syncJobInstanceService.StepStarted(CurrentStepModel.JobInstanceStepId);
            }
            
            return CurrentStep != null;
        }

        /// <summary>
        /// Moves back one loop iteration at the same step number, saving the current iteration
        /// first while it is in progress. CurrentStep is not changed, because every iteration
        /// shares one workflow step. Returns false and changes nothing when no earlier iteration is
        /// found, as on the first iteration.
        /// </summary>
        public async Task<bool> PreviousLoopAsync(FormStepViewModel formStep)
        {
            _logger.Info(
                $"Navigating to previous loop step from JobInstanceStepId=[{CurrentStepModel?.JobInstanceStepId}] StepId=[{CurrentStepModel?.StepId}] LoopIteration=[{CurrentStepModel?.LoopIteration}]");
            // Example: iteration 3 at step number 5 looks for iteration 2 at step number 5. A null
            // LoopIteration gives null through lifted arithmetic, so the lookup is made with a
            // null iteration.
            var previousLoop = await _stepService.GetLatestLoopAsync(CurrentStepModel.StepId,
                CurrentStepModel.JobInstanceId, CurrentStepModel.LoopIteration - 1, CurrentStepModel.StepNumber);
            if (previousLoop != null)
            {
                if (CurrentStepModel.StepStatus == JobInstanceStepStatus.InProgress)
                {
                    _logger.Info(
                        $"Updating values for InProgress JobInstanceStepId=[{CurrentStepModel?.JobInstanceStepId}] StepId=[{CurrentStepModel?.StepId}] LoopIteration=[{CurrentStepModel?.LoopIteration}]");
                    await SaveStepData(formStep, true);
                }

                CurrentStepModel = previousLoop;
                // Reloaded so the iteration just saved and left shows up in the completed list.
                PreviousStepModels = await _stepService.GetCompletedStepsAsync(JobInstanceModel.JobInstanceId);
                await GetChildStepsIfFormStep();
                _logger.Info(
                    $"Previous JobInstanceStepId=[{CurrentStepModel?.JobInstanceStepId}] StepId=[{CurrentStepModel?.StepId}] LoopIteration=[{CurrentStepModel?.LoopIteration}] loaded");
            }
            else
            {
                _logger.Error($"Failed to load previous loop step for JobInstanceStepId=[{CurrentStepModel?.JobInstanceStepId}]");
            }

            return previousLoop != null;
        }

        /// <summary>
        /// Steps back along the stored previous-step link. The current step is saved only while in
        /// progress, so navigating back does not overwrite answers of a step that was already
        /// completed. The loaded record keeps its stored status, and NextStep only completes it
        /// again if it is in progress or an edit restarts it.
        /// </summary>
        public async Task<bool> PreviousStep(BaseStepViewModel baseStep)
        {
            _logger.Info(
                $"Navigating to previous step from JobInstanceStepId=[{CurrentStepModel?.JobInstanceStepId}] StepId=[{CurrentStepModel?.StepId}]");
            var previousStepModel = await _stepService.GetPreviousStepAsync(CurrentStepModel.JobInstanceStepId);
            if (previousStepModel != null)
            {
                if (CurrentStepModel.StepStatus == JobInstanceStepStatus.InProgress)
                {
                    _logger.Info(
                        $"Updating values for InProgress JobInstanceStepId=[{CurrentStepModel?.JobInstanceStepId}] StepId=[{CurrentStepModel?.StepId}]");
                    await SaveStepData(baseStep);
                }

                // The template model is built while CurrentStepModel is still the step being left,
                // so that step's answers count when the earlier step is resolved.
                var step = _procedure.SetStep(previousStepModel.StepId, await GetProcedureProJobModel(),
                    _collectionDataService);
                if (step == null)
                {
                    _logger.Error($"Failed to get StepId=[{previousStepModel?.StepId}] from workflow xml");
                }

                CurrentStepModel = previousStepModel;
                CurrentStep = step;
                // Reloaded after moving back so templates and PreviousStepModel use the current
                // completed set.
                PreviousStepModels = await _stepService.GetCompletedStepsAsync(JobInstanceModel.JobInstanceId);
                await GetChildStepsIfFormStep();
                await GetChecklistChecksIfChecklistStep();
                _logger.Info($"Previous JobInstanceStepId=[{CurrentStepModel?.JobInstanceStepId}] StepId=[{CurrentStepModel?.StepId}] loaded");
            }
            else
            {
                _logger.Error($"Failed to load previous step for JobInstanceStepId=[{CurrentStepModel?.JobInstanceStepId}]");
            }

            return previousStepModel != null;
        }

        /// <summary>
        /// Pauses whichever step record is in progress and then the job, and sends the paused
        /// event. The shown step's values are saved only when it is that open step. Returns false,
        /// pausing nothing, when no step is in progress.
        /// </summary>
        public async Task<bool> Pause(BaseStepViewModel baseStep)
        {
            Throw.IfNull(JobInstanceModel, nameof(JobInstanceModel));
            // The same terminal-state rule as in StartOrResumeJobInstance and AbandonAsync.
            if (JobInstanceModel.Status == JobInstanceStatus.Abandoned ||
                JobInstanceModel.Status == JobInstanceStatus.Completed)
            {
                throw new JobInstanceException($"Cannot Pause an Abandoned or Completed JobInstance",
                    JobInstanceModel);
            }

            _logger.Info($"Pausing JobInstanceId=[{JobInstanceModel?.JobInstanceId}]");
            var inProgressStepModel = await _stepService.GetCurrentStepAsync(JobInstanceModel.JobInstanceId);
            if (inProgressStepModel != null)
            {
                // Top-level resources are synced here, and SaveStepData below is called with
                // resource sync off, so they are processed once.
                if (CurrentStepModel.StepId == inProgressStepModel.StepId && IsValuesArrayModified(CurrentStepModel?.ValueResourceIds, baseStep?.ValueResourceIds))
                {
                    await InsertAndSyncNewResources(JobInstanceModel.JobInstanceId, CurrentStepModel.JobInstanceStepId, baseStep.ValueResourceIds);
                }

                _logger.Info(
                    $"Pausing InProgress JobInstanceStepId=[{inProgressStepModel?.JobInstanceStepId}] StepId=[{inProgressStepModel?.StepId}] on JobInstanceId =[{JobInstanceModel?.JobInstanceId}]");
                // After going back to an earlier step, CurrentStepModel is not the open step, and
                // its stored answers are left untouched.
                if (CurrentStepModel.StepId == inProgressStepModel.StepId)
                {
                    await SaveStepData(baseStep, false);
                }

                await _stepService.PauseStepAsync(inProgressStepModel.JobInstanceStepId);
                // Reassigned from the service so the paused status is what later checks see.
                JobInstanceModel = await _jobInstanceService.PauseJobInstanceAsync(JobInstanceModel.JobInstanceId);
                await _syncJobInstanceService.JobInstancePaused(JobInstanceModel.JobInstanceId);
            }
            else
            {
                _logger.Error($"Error pausing JobInstanceId=[{JobInstanceModel?.JobInstanceId}] - no InProgress step was found");
            }

            return inProgressStepModel != null && JobInstanceModel != null;
        }

        /// <summary>
        /// Requires NextStep to have returned false (CurrentStep null) and the job to be Active.
        /// The result comes from the record returned by the service, and the completed event is
        /// sent before that status is checked.
        /// </summary>
        public async Task<bool> CompleteJobInstanceAsync()
        {
            if (CurrentStep != null)
            {
                throw new JobInstanceException("Job Instance cannot be completed whilst there is a current step active.",
                    JobInstanceModel);
            }

            if (JobInstanceModel.Status != JobInstanceStatus.Active)
            {
                throw new JobInstanceException("Job Instance can only be completed if currently Active.",
                    JobInstanceModel);
            }

            _logger.Info($"Completing JobInstanceId=[{JobInstanceModel?.JobInstanceId}]");
            // Any status other than Completed in the returned record is logged and turned into a
            // false result, not an exception.
            JobInstanceModel = await _jobInstanceService.CompleteJobInstanceAsync(JobInstanceModel.JobInstanceId);
            await _syncJobInstanceService.JobInstanceCompleted(JobInstanceModel.JobInstanceId);
            if (JobInstanceModel.Status != JobInstanceStatus.Completed)
            {
                _logger.Error(
                    $"Failed to complete JobInstanceId=[{JobInstanceModel?.JobInstanceId}] JobInstanceStatus=[{JobInstanceModel?.Status}]");
            }

            return JobInstanceModel.Status == JobInstanceStatus.Completed;
        }

        /// <summary>
        /// Allowed from any status except Abandoned or Completed. The reason is passed to the
        /// service as given; RequiresAbandonReason is only exposed to callers.
        /// </summary>
        public async Task<bool> AbandonAsync(string abandonReason)
        {
            Throw.IfNull(JobInstanceModel, nameof(JobInstanceModel));
            if (JobInstanceModel.Status == JobInstanceStatus.Abandoned ||
                JobInstanceModel.Status == JobInstanceStatus.Completed)
            {
                throw new JobInstanceException($"Cannot Abandon an Abandoned or Completed JobInstance",
                    JobInstanceModel);
            }

            _logger.Info($"Abandoning JobInstanceId=[{JobInstanceModel?.JobInstanceId}]");
            // As with completion, the event is sent first and the returned status decides the
            // result.
            JobInstanceModel = await _jobInstanceService.AbandonJobInstanceAsync(JobInstanceModel.JobInstanceId, abandonReason);
            await _syncJobInstanceService.JobInstanceAbandoned(JobInstanceModel.JobInstanceId);
            if (JobInstanceModel.Status != JobInstanceStatus.Abandoned)
            {
                _logger.Error(
                    $"Failed to abandon JobInstanceId=[{JobInstanceModel?.JobInstanceId}] JobInstanceStatus=[{JobInstanceModel?.Status}]");
            }

            return JobInstanceModel.Status == JobInstanceStatus.Abandoned;
        }

        /// <summary>
        /// Reports need the read-reports scope in the app state; ViewReportAsync checks this before
        /// any download.
        /// </summary>
        public bool CanReportsBeDownloaded()
        {
            return _appState.HasScope(AppState.ScopeReadReports);
        }

        /// <summary>
        /// Returns InsufficientPermissions without the scope, Cancelled when a
        /// TaskCanceledException is thrown, the view result when the download succeeds, and Error
        /// otherwise. Any other exception is logged and not rethrown.
        /// </summary>
        public async Task<ViewReportStatus> ViewReportAsync()
        {
            var returnStatus = ViewReportStatus.Error;
            if (CanReportsBeDownloaded())
            {
                try
                {
                    _logger.Info($"Downloading report for JobInstanceId=[{JobInstanceModel?.JobInstanceId}]");
                    // A fresh source for each call, so an earlier cancellation cannot affect this
                    // download.
                    _viewReportCancellationToken = new CancellationTokenSource();
                    var reportDownloaded =
                        await _reportService.DownloadReportAsync(JobInstanceModel.JobInstanceId,
                            _viewReportCancellationToken.Token);
                    // Stops before opening the report when cancellation was requested while the
                    // download was running.
                    _viewReportCancellationToken.Token.ThrowIfCancellationRequested();
                    if (reportDownloaded)
                    {
                        _logger.Info(
                            $"Download report for JobInstanceId=[{JobInstanceModel?.JobInstanceId}] complete - viewing report");
                        // The view call decides the final status once the file is downloaded.
                        returnStatus = _reportService.ViewReport(JobInstanceModel.JobInstanceId);
                    }
                    else
                    {
                        _logger.Error($"Failed to download report for JobInstanceId=[{JobInstanceModel?.JobInstanceId}]");
                    }
                }
                catch (TaskCanceledException)
                {
                    _logger.Info($"Job Instance {JobInstanceModel.JobInstanceId} Report was cancelled");
                    returnStatus = ViewReportStatus.Cancelled;
                }
                catch (Exception ex)
                {
                    _logger.Error(
                        $"There was a problem downloading report for Job Instance: {JobInstanceModel.JobInstanceId}",
                        ex);
                }
            }
            else
            {
                _logger.Info("Reports cannot be viewed due to insufficient permissions");
                returnStatus = ViewReportStatus.InsufficientPermissions;
            }

            return returnStatus;
        }

        /// <summary>
        /// Does nothing before the first report request; afterwards it cancels the most recent
        /// source.
        /// </summary>
        public void CancelReportViewing()
        {
            if (_viewReportCancellationToken?.Token.CanBeCanceled == true)
            {
                _logger.Info("Cancelling view report");
                _viewReportCancellationToken.Cancel();
            }
        }

        /// <summary>
        /// The token source here is never cancelled by this method, so a Cancelled result comes
        /// only from cancellation raised inside the service. Exceptions other than cancellation
        /// reach the caller.
        /// </summary>
        public async Task<WebCallSuccessStatus> AssignJob(Guid jobInstanceId, string userId)
        {
            var webCallResult = WebCallSuccessStatus.Success;
            try
            {
                _logger.Info($"Assigning JobInstanceId=[{jobInstanceId}] to userId=[{userId}]");
                var cancellationTokenSource = new CancellationTokenSource();
                webCallResult = await _jobInstanceService.AssignJob(jobInstanceId, userId, cancellationTokenSource.Token);
                if (webCallResult == WebCallSuccessStatus.Success)
                {
                    _logger.Info($"Successfully assigned JobInstanceId=[{jobInstanceId}] to userId=[{userId}]");
                }
                else
                {
                    _logger.Error($"Failed to assign JobInstanceId=[{jobInstanceId}] " +
                        $"to userId=[{userId}] webCallSuccessStatus=[{webCallResult}]");
                }
            }
            catch (OperationCanceledException)
            {
                webCallResult = WebCallSuccessStatus.Cancelled;
                _logger.Info($"Assign Job for JobInstanceId {jobInstanceId} was cancelled");
            }

            return webCallResult;
        }

        /// <summary>
        /// Asks the loaded workflow, so it needs _procedure from Initialize.
        /// </summary>
        public bool ContainsBarcodeSteps()
        {
            return _procedure.ContainsBarcodeSteps();
        }

        /// <summary>
        /// Completes this iteration, also when isUpdated is set even if it was already completed,
        /// then moves to the next iteration at the same step number. It reuses that iteration's
        /// record when it is in progress or completed, or starts a new one when none exists. Any
        /// other status leaves CurrentStepModel on the iteration just completed.
        /// </summary>
        public async Task NextLoopAsync(FormStepViewModel formStep, bool isUpdated = false)
        {
            if (CurrentStepModel.StepStatus == JobInstanceStepStatus.InProgress || isUpdated)
            {
                await SaveStepData(formStep);
                _logger.Info(
                    $"Completing JobInstanceStepId=[{CurrentStepModel?.JobInstanceStepId}] StepId=[{CurrentStepModel?.StepId}] LoopIteration=[{CurrentStepModel.LoopIteration}]");
                await _stepService.CompleteAsync(CurrentStepModel.JobInstanceStepId);
                JobInstanceModel = await _jobInstanceService.SetLastUpdatedDateAsync(JobInstanceModel.JobInstanceId,
                    _dateTimeProvider.GetCurrentDateTime());
                await _syncJobInstanceService.StepCompleted(CurrentStepModel.JobInstanceStepId);
            }

            var previousStepId = CurrentStepModel.JobInstanceStepId;
            var loop =
                await _stepService.GetLatestLoopAsync(CurrentStep.StepId, JobInstanceModel.JobInstanceId,
                    CurrentStepModel.LoopIteration + 1, CurrentStepModel.StepNumber);
            switch (loop?.StepStatus)
            {
                case JobInstanceStepStatus.InProgress:
                case JobInstanceStepStatus.Completed:
                    CurrentStepModel = loop;
                    break;
                case null:
                    // Started with the same step number, not plus one, so the new record is
                    // another iteration of this step, linked to the one just completed.
                    var nextStep =
                        await _stepService.StartAsync(JobInstanceModel.JobInstanceId, CurrentStep,
                            CurrentStepModel.StepNumber, previousStepId);
                    CurrentStepModel = nextStep;
                    break;
            }
            
            // Reloaded so the iteration just completed appears in the completed list.
            PreviousStepModels = await _stepService.GetCompletedStepsAsync(JobInstanceModel.JobInstanceId);
            await GetChildStepsIfFormStep();
            if (CurrentStepModel != null)
            {
                _logger.Info(
                    $"Started JobInstanceStepId=[{CurrentStepModel?.JobInstanceStepId}] StepId=[{CurrentStep?.StepId}] LoopIteration=[{CurrentStepModel?.LoopIteration}] for JobInstanceId=[{JobInstanceModel?.JobInstanceId}]");
            }
            else
            {
                _logger.Error(
                    $"Failed to start StepId=[{CurrentStep?.StepId}] for JobInstanceId=[{JobInstanceModel?.JobInstanceId}]");
            }

            JobInstanceModel = await _jobInstanceService.SetLastUpdatedDateAsync(JobInstanceModel.JobInstanceId,
                _dateTimeProvider.GetCurrentDateTime());
            await _syncJobInstanceService.StepStarted(CurrentStepModel.JobInstanceStepId);
        }

        /// <summary>
        /// Passes the step service's answer straight through; a null result is not interpreted
        /// here.
        /// </summary>
        public async Task<int?> GetTotalLoopIterationsAsync()
        {
            return await _stepService.GetTotalLoopIterationsAsync(CurrentStepModel.JobInstanceStepId);
        }

        /// <summary>
        /// Cancels the current iteration and loads the iteration the step service reports at the
        /// same step number. The workflow's next step id goes with the cancel, or Guid.Empty when
        /// there is none. Returns false and keeps the state unchanged when the service reports no
        /// iteration.
        /// </summary>
        public async Task<bool> DeleteCurrentLoopStepAsync()
        {
            // The next step is resolved before anything is cancelled, while the template model
            // still includes the current record.
            var nextStep = _procedure.GetNextStep(CurrentStep, await GetProcedureProJobModel(), _collectionDataService);
            var nextLoopIteration =
                await _stepService.CancelLoopStepAsync(CurrentStepModel.JobInstanceStepId, nextStep?.StepId ?? Guid.Empty);
            if (nextLoopIteration != null)
            {
                CurrentStepModel = await _stepService.GetLatestLoopAsync(CurrentStep.StepId, JobInstanceModel.JobInstanceId,
                    nextLoopIteration, CurrentStepModel.StepNumber);
                PreviousStepModels = await _stepService.GetCompletedStepsAsync(JobInstanceModel.JobInstanceId);
                await GetChildStepsIfFormStep();
            }

            return nextLoopIteration != null;
        }

        /// <summary>
        /// The URL must be non-empty; the request and its cancellation are handled by the step
        /// service.
        /// </summary>
        public async Task<GetApiResult<DynamicUrlResult>> GetDynamicUrlResultsAsync(string dynamicUrl,
            CancellationToken cancellationToken)
        {
            Throw.IfNullOrEmpty(dynamicUrl, nameof(dynamicUrl));
            return await _stepService.GetDynamicUrlResultsAsync(dynamicUrl, cancellationToken);
        }

        /// <summary>
        /// Builds the model read by workflow templates and conditions: team, job, current step,
        /// user, completed steps with current answers merged in, cancelled steps and job metadata.
        /// values lets NextStep supply answers just entered; other callers use the stored values. A
        /// null PreviousStepModels, as before the first step of a new job, gives an empty list of
        /// earlier steps.
        /// </summary>
        private async Task<HandlebarJobModel> GetProcedureProJobModel(string[] values = null)
        {
            // A null result from the service becomes an empty list, so the builder never receives
            // null for cancelled steps.
            var cancelledSteps = await _stepService.GetCancelledStepsAsync(JobInstanceModel.JobInstanceId);
            return HandlebarModelBuilder.ConvertToHandlebarJobModel(_appState.GetTeamName(),
                JobInstanceModel,
                CurrentStepModel,
                _appState.GetUserId(),
                _appState.GetNameOrUsername(true),
                PreviousStepModels != null ? GetValidatedModels(values) : new List<JobInstanceStepModel>(),
                cancelledSteps != null
                    ? cancelledSteps.ToList()
                    : new List<JobInstanceStepModel>(),
                JobInstanceModel.Metadata);
        }

        /// <summary>
        /// Copies the list, but the records are shared, so setting Values also changes the records
        /// in PreviousStepModels and CurrentStepModel. If the current step is already among the
        /// completed ones, that record's values are replaced; otherwise the current record is
        /// appended only when it has a creation time. Example: step A completed, now on B with
        /// values ["x"] gives [A, B] with B.Values = ["x"].
        /// </summary>
        private List<JobInstanceStepModel> GetValidatedModels(string[] values = null)
        {
            var expandedSteps = PreviousStepModels.ToList();
            // Matches by workflow step id, not record id, so when a step appears more than once
            // only the first completed record of it receives the values.
            var matchedStep = expandedSteps.FirstOrDefault(s => s.StepId == CurrentStepModel.StepId);
            if (matchedStep != null)
            {
                if (values != null)
                {
                    matchedStep.Values = values;
                }
                else
                {
                    matchedStep.Values = CurrentStepModel.Values;
                }
            }
            else
            {
                // DateTime.MinValue marks a record with no creation time, and such a record is not
                // added to the list.
                if (CurrentStepModel.Created != DateTime.MinValue)
                {
                    if (values != null)
                    {
                        CurrentStepModel.Values = values;
                    }

                    expandedSteps.Add(CurrentStepModel);
                }
            }

            return expandedSteps;
        }

        /// <summary>
        /// Used by NextStep when an edited step is not in a loop. It cancels the current record and
        /// every later one, starts a replacement with the same step number and previous link, then
        /// clears child ids on the view so SaveStepData stores the form's children under the new
        /// record. Unlike the loop branch, the cancel event is sent even if nothing was cancelled.
        /// </summary>
        private async Task CancelCurrentAndForwardStepsAndCreateNewStep(BaseStepViewModel baseStep)
        {
            var cancelledStepIds = await _stepService.CancelForwardStepsAsync(CurrentStepModel.JobInstanceStepId);
            _logger.Info("cancelledStepIds=[" + string.Join(", ", cancelledStepIds) + "]");
            JobInstanceModel = await _jobInstanceService.SetLastUpdatedDateAsync(JobInstanceModel.JobInstanceId,
                _dateTimeProvider.GetCurrentDateTime());
            await _syncJobInstanceService.StepsCancelled(CurrentStepModel.JobInstanceId);
            // Keeping StepNumber and PreviousJobInstanceStepId from the cancelled record leaves
            // the chain of steps unchanged.
            CurrentStepModel =
                await _stepService.StartAsync(JobInstanceModel.JobInstanceId, CurrentStep,
                    CurrentStepModel.StepNumber, CurrentStepModel.PreviousJobInstanceStepId);
            _logger.Info($"Started JobInstanceStepId=[{CurrentStepModel?.JobInstanceStepId}] StepId=[{CurrentStepModel?.StepId}]");
            PreviousStepModels = await _stepService.GetCompletedStepsAsync(JobInstanceModel.JobInstanceId);
            // The last-updated date is set twice, once for the cancel and once for the start, each
            // followed by its own sync event.
            JobInstanceModel = await _jobInstanceService.SetLastUpdatedDateAsync(JobInstanceModel.JobInstanceId,
                _dateTimeProvider.GetCurrentDateTime());
            await _syncJobInstanceService.StepStarted(CurrentStepModel.JobInstanceStepId);

            if (baseStep is FormStepViewModel formStepViewModel)
            {
                foreach (var child in formStepViewModel.ChildStepViewModels)
                {
                    child.ChildStepId = Guid.Empty;
                }
            }
        }

        /// <summary>
        /// Writes the view's values, resource ids, notes, approval and metadata to the current
        /// record. For a form step, it then writes the child records and syncs their resources.
        /// Passing false for syncResources lets Pause skip the top-level resource sync it has
        /// already done.
        /// </summary>
        private async Task SaveStepData(IBaseStepViewModel baseStep, bool syncResources = true)
        {
            // New resources are handled only when the resource id list differs from the stored
            // one, so re-saving an unchanged step creates nothing.
            if (syncResources && IsValuesArrayModified(CurrentStepModel?.ValueResourceIds, baseStep?.ValueResourceIds))
            {
                await InsertAndSyncNewResources(JobInstanceModel.JobInstanceId, CurrentStepModel.JobInstanceStepId,
                    baseStep.ValueResourceIds);
            }

            await _stepService.UpdateValuesAsync(CurrentStepModel.JobInstanceStepId, baseStep.Values,
                baseStep.ValueResourceIds, baseStep.Notes, baseStep.ApprovalId, baseStep.ApprovalStatus, baseStep.Metadata);
            
            if (baseStep is FormStepViewModel formStepViewModel)
            {
                // We need to store the child steps first so we have retrieve the child JobInstanceStepId 
                await _stepService.InsertOrUpdateChildStepDataAsync(GenerateChildStepModels(
                    formStepViewModel.ChildStepViewModels, 
                    CurrentStepModel.JobInstanceStepId,
                    JobInstanceModel.JobInstanceId));
                // Compares against CurrentStepModel.ChildStepModels as loaded before this save, so
                // only children whose resources changed since that load are processed.
                await InsertAndSyncFormStepResources(formStepViewModel);
            }
        }

        /// <summary>
        /// Maps each child view to an in-progress child record under the given parent and job,
        /// stamped with the current user. A child's tags, when present, go into Metadata under
        /// "tags"; otherwise Metadata is an empty dictionary.
        /// </summary>
        private IList<ChildStepModel> GenerateChildStepModels(IEnumerable<IBaseStepViewModel> viewModels,
            Guid jobInstanceStepId, Guid jobInstanceId)
        {
            var modelList = new List<ChildStepModel>(viewModels.Count());
            var userId = _appState.GetUserId();
            var nameOrUsername = _appState.GetNameOrUsername(true);
            foreach (var viewModel in viewModels)
            {
                modelList.Add(new ChildStepModel
                {
                    ChildStepId = viewModel.ChildStepId,
                    JobInstanceStepId = jobInstanceStepId,
                    JobInstanceId = jobInstanceId,
                    StepId = viewModel.Step.StepId,
                    StepType = viewModel.StepType,
                    StepTitle = viewModel.Title,
                    StepDescription = viewModel.Description,
                    StepStatus = JobInstanceStepStatus.InProgress,
                    UserId = userId,
                    UserName = nameOrUsername,
                    Values = viewModel.Values,
                    ValueResourceIds = viewModel.ValueResourceIds,
                    Metadata = !string.IsNullOrEmpty(viewModel.Step.Tags)
                        ? new Dictionary<string, string>
                        {
                            { "tags",  viewModel.Step.Tags}
                        }
                        : new Dictionary<string, string>()
                });
            }

            return modelList;
        }

        /// <summary>
        /// Loads stored child records only for form steps; other steps keep whatever
        /// ChildStepModels they already had.
        /// </summary>
        private async Task GetChildStepsIfFormStep()
        {
            if (CurrentStep is IFormStep)
            {
                CurrentStepModel.ChildStepModels =
                    await _stepService.GetChildStepsAsync(CurrentStepModel.JobInstanceStepId);
            }
        }

        /// <summary>
        /// For checklist steps, collects the values from every record of this step and stores them
        /// in the record's metadata under "ChecklistChecks", replacing any earlier entry. Metadata
        /// must be non-null.
        /// </summary>
        private async Task GetChecklistChecksIfChecklistStep()
        {
            if (CurrentStep is IChecklistInputStep)
            {
                var checklistChecks = await _stepService.GetValuesFromAllStepsWithStepIdAsync(CurrentStepModel);
                // Adding an existing key would fail, hence the check before choosing between
                // overwrite and add.
                if (CurrentStepModel.Metadata.ContainsKey("ChecklistChecks"))
                {
                    CurrentStepModel.Metadata["ChecklistChecks"] = checklistChecks;
                }
                else
                {
                    CurrentStepModel.Metadata.Add(new KeyValuePair<string, string>("ChecklistChecks", checklistChecks));
                }
            }
        }

        /// <summary>
        /// Compares element by element, in order, when both arrays exist; otherwise the arrays
        /// count as modified only when exactly one is null. Examples: [a,b] vs [a,b] gives false;
        /// [b,a] vs [a,b] gives true; [a] vs [a,b] gives true; null vs [] gives true; null vs null
        /// gives false.
        /// </summary>
        private bool IsValuesArrayModified(string[] previousValues, string[] currentValues)
        {
            return previousValues != null && currentValues != null 
                ? !previousValues.SequenceEqual(currentValues) 
                : previousValues != currentValues;
        }

        /// <summary>
        /// Matches each child view to its stored child by workflow step id and syncs resources for
        /// children whose ids changed, filed under the child's own step id. A child with no stored
        /// match counts as changed whenever it has a resource list. SingleOrDefault throws if two
        /// stored children share a step id.
        /// </summary>
        private async Task InsertAndSyncFormStepResources(FormStepViewModel formStepViewModel)
        {
            foreach (var child in formStepViewModel.ChildStepViewModels)
            {
                var matchedStep = CurrentStepModel.ChildStepModels?.SingleOrDefault(x => x.StepId == child.Step.StepId);
                if (IsValuesArrayModified(matchedStep?.ValueResourceIds, child?.ValueResourceIds))
                {
                    await InsertAndSyncNewResources(JobInstanceModel.JobInstanceId, child.JobInstanceStepId,
                        child.ValueResourceIds);
                }
            }
        }

        /// <summary>
        /// For each resource id not already known, creates a resource record tied to the job and
        /// step, marked Captured when its file is on the device and DownloadRequired otherwise,
        /// then queues captured ones for upload without waiting. Known ids are skipped, so
        /// repeating a list adds nothing. A null list does nothing, and an id that is not a GUID
        /// makes Guid.Parse throw.
        /// </summary>
        private async Task InsertAndSyncNewResources(Guid jobInstanceId, Guid jobInstanceStepId,
            string[] valueResourceIds)
        {
            if (valueResourceIds == null)
            {
                return;
            }

            foreach (var resourceIdStr in valueResourceIds)
            {
                var resourceId = Guid.Parse(resourceIdStr);
                var resourceModel = await _resourceService.GetResourceIfExistsAsync(resourceId);
                if (resourceModel == null)
                {
                    resourceModel = new ResourceModel
                    {
                        JobInstanceId = jobInstanceId,
                        UniqueStepId = jobInstanceStepId,
                        ResourceId = resourceId
                    };

                    // Only resources marked Captured are queued for upload below; the rest are
                    // marked as needing a download.
                    resourceModel.ResourceStatus = _resourceService.IsResourceFileAvailable(resourceId)
                        ? ResourceStatus.Captured
                        : ResourceStatus.DownloadRequired;

                    _logger.Info(
                        $"Adding ResourceId=[{resourceId}] ResourceStatus=[{resourceModel?.ResourceStatus}] for jobInstanceStepId=[{jobInstanceStepId}] on jobInstanceId=[{jobInstanceId}]");
                    await _resourceService.CreateOrUpdateResourceAsync(resourceModel);

                    if (resourceModel.ResourceStatus == ResourceStatus.Captured)
                    {
                        // Asynchronously upload the resource on save and continue
                        _ = Task.Run(() =>
                        {
                            try
                            {
                                _logger.Info(
                                    $"Queuing ResourceId=[{resourceId}] for upload via sync service");
                                _ = _syncResourceService.SyncUploadResourceAsync(resourceId, jobInstanceId);
                            }
                            catch (Exception e)
                            {
                                _logger.Error($"Error processing resource {resourceId} for upload.");
                                _analytics.TrackException(e);
                            }
                        });
                    }
                }
            }
        }
    }
}
