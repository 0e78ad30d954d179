/*
 * Manages job instance step records: it creates them with defaults, records pause and resume time
 * events, writes values, completes and cancels them, keeps loop iterations in order and stores
 * child step data. Most public methods follow one pattern: validate the id, load the step through
 * GetStep, throw InvalidStepException when it is missing, stamp the current time and the user from
 * app state, then persist through the step repository. StartAsync and ResumeStepAsync start
 * location updates and PauseStepAsync stops them, while CompleteAsync reads the latest location.
 * Loop iterations are numbered on start, renumbered and relinked on cancel, and copied with their
 * child steps on recreate.
 */
using Cyriro.Mobile.Application.Support.DateTimeProvider;
using Exception = Cyriro.Mobile.Application.Support.Error.Exception;
using Cyriro.Mobile.Application.Support.Extensions;
using Cyriro.Mobile.Components.LocationProvider;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.FormStep;
using Cyriro.Mobile.Models.Approval;
using Cyriro.Mobile.Models.Steps;
using TimeEvent = Cyriro.Mobile.Models.TimeEvent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.DynamicUrl;
using WorkfloPlus.Core.WebApi.DynamicUrl.DataContracts;

namespace WorkfloPlus.Core.Services
{
    public class StepService : IStepService
    {
        /// <summary>
        /// Holds the step records. Every lookup, store and update of a JobInstanceStepModel goes
        /// through it.
        /// </summary>
        private readonly IJobInstanceStepRepository _jobInstanceStepRepository;
        /// <summary>
        /// Holds the child step rows that are attached to a parent job instance step by
        /// JobInstanceStepId.
        /// </summary>
        private readonly IChildStepRepository _childStepRepository;
        private readonly IDateTimeProvider _dateTimeProvider;
        /// <summary>
        /// Its current Location is read on completion, and its updates are switched on and off by
        /// start, resume and pause.
        /// </summary>
        private readonly ILocationProvider _locationProvider;
        /// <summary>
        /// Supplies the user id and display name stamped on every step this class creates or
        /// changes on behalf of the user.
        /// </summary>
        private readonly IAppState _appState;
        /// <summary>
        /// Used only by GetDynamicUrlResultsAsync.
        /// </summary>
        private readonly IDynamicUrlApi _dynamicUrlApi;

        /// <summary>
        /// Only stores the dependencies and checks none of them. Several methods later check
        /// _jobInstanceStepRepository for null through Throw.IfNull when they run.
        /// </summary>
        public StepService(IJobInstanceStepRepository jobInstanceStepRepository, IDateTimeProvider dateTimeProvider, ILocationProvider locationProvider, IAppState appState, IChildStepRepository childStepRepository, IDynamicUrlApi dynamicUrlApi)
        {
            _jobInstanceStepRepository = jobInstanceStepRepository;
            _childStepRepository = childStepRepository;
            _dateTimeProvider = dateTimeProvider;
            _locationProvider = locationProvider;
            _appState = appState;
            _dynamicUrlApi = dynamicUrlApi;
        }

        /// <summary>
        /// The repository decides which steps count as forward of the given one. Each of them is
        /// marked Cancelled and its id is returned in the order the repository gave it. An empty
        /// result writes nothing and returns an empty list.
        /// </summary>
        public async Task<IList<Guid>> CancelForwardStepsAsync(Guid jobInstanceStepId)
        {
            ValidateJobInstanceStepId(jobInstanceStepId);

            var step = await GetStep(jobInstanceStepId);
            if (step == null)
            {
                throw new Cyriro.Mobile.Application.Support.InternalExceptions.InvalidStepException("JobInstanceStep not found in the database");
            }

            var jobInstanceStepsForwardToUpdate = await _jobInstanceStepRepository.GetJobInstanceStepsToCancelAsync(step);

            var cancelStepsIds = new List<Guid>();
            // Taken once before the loop so every step cancelled in this call has identical
            // Cancelled and Updated values.
            var cancelDateTime = _dateTimeProvider.GetCurrentDateTime();
            foreach (var jobInstanceStep in jobInstanceStepsForwardToUpdate)
            {
                cancelStepsIds.Add(jobInstanceStep.JobInstanceStepId);
                jobInstanceStep.StepStatus = JobInstanceStepStatus.Cancelled;
                jobInstanceStep.Cancelled = cancelDateTime;
                jobInstanceStep.Updated = cancelDateTime;
                jobInstanceStep.UserId = _appState.GetUserId();
                jobInstanceStep.UserName = _appState.GetNameOrUsername(true);
                // Each step is saved on its own. If a later update fails, the steps already saved
                // stay cancelled.
                await _jobInstanceStepRepository.UpdateAsync(jobInstanceStep);
            }

            return cancelStepsIds;
        }

        /// <summary>
        /// Sets status Complete with the same timestamp in Completed and Updated, attaches the last
        /// known location if there is one, and saves the step.
        /// </summary>
        public async Task CompleteAsync(Guid jobInstanceStepId)
        {
            ValidateJobInstanceStepId(jobInstanceStepId);

            var step = await GetStep(jobInstanceStepId);
            if (step == null)
            {
                throw new Cyriro.Mobile.Application.Support.InternalExceptions.InvalidStepException("JobInstanceStep not found in the database");
            }

            var nowdate = _dateTimeProvider.GetCurrentDateTime();
            step.StepStatus = JobInstanceStepStatus.Complete;
            step.Completed = nowdate;
            step.Updated = nowdate;

            var location = _locationProvider.Location;
            // With no location available, step.Location keeps whatever value it already had.
            if (location != null)
            {
                // Captured takes the location fix's own timestamp, not the completion time, so the
                // two can differ.
                var coordinates = new Coordinates { Captured = location.Timestamp, Lat = location.Latitude, Long = location.Longitude };
                step.Location = coordinates;
            }

            step.UserId = _appState.GetUserId();
            step.UserName = _appState.GetNameOrUsername(true);

            await _jobInstanceStepRepository.UpdateAsync(step);
        }

        public async Task<JobInstanceStepModel> GetCurrentStepAsync(Guid jobInstanceId)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobInstanceId, nameof(jobInstanceId));

            return await _jobInstanceStepRepository.GetCurrentStep(jobInstanceId);
        }

        /// <summary>
        /// Loads every step of the job instance and filters in memory, keeping only those with
        /// status Complete.
        /// </summary>
        public async Task<IList<JobInstanceStepModel>> GetCompletedStepsAsync(Guid jobInstanceId)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobInstanceId, nameof(jobInstanceId));

            var steps = await _jobInstanceStepRepository.GetAllJobInstanceStepsAsync(jobInstanceId);
            return steps.Where(x => x.StepStatus == JobInstanceStepStatus.Complete).ToList();
        }

        /// <summary>
        /// Same in-memory filter as GetCompletedStepsAsync, but it keeps Cancelled steps.
        /// </summary>
        public async Task<IList<JobInstanceStepModel>> GetCancelledStepsAsync(Guid jobInstanceId)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobInstanceId, nameof(jobInstanceId));

            var steps = await _jobInstanceStepRepository.GetAllJobInstanceStepsAsync(jobInstanceId);
            return steps.Where(x => x.StepStatus == JobInstanceStepStatus.Cancelled).ToList();
        }

        /// <summary>
        /// Unlike the other step methods, this returns null for an unknown id instead of throwing.
        /// </summary>
        public async Task<JobInstanceStepModel> GetStepAsync(Guid jobInstanceStepId)
        {
            ValidateJobInstanceStepId(jobInstanceStepId);

            return await GetStep(jobInstanceStepId);
        }

        /// <summary>
        /// Creates and stores a new step record for stepBase at position stepNumber, optionally
        /// linked to a previous step, and returns it.
        /// </summary>
        public async Task<JobInstanceStepModel> StartAsync(Guid jobInstanceId, IStepBase stepBase, int stepNumber, Guid? previousJobInstanceStepId = null)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobInstanceId, nameof(jobInstanceId));
            Exception.Throw.IfNull(stepBase, nameof(stepBase));
            Exception.Throw.IfNull(_jobInstanceStepRepository, nameof(_jobInstanceStepRepository));

            // The previous step is loaded only to confirm that it exists. Nothing else about it is
            // used.
            if (previousJobInstanceStepId.HasValue)
            {
                var prevjobInstanceStepId = previousJobInstanceStepId.Value;
                var previousStep = await GetStep(prevjobInstanceStepId);
                if (previousStep == null)
                {
                    throw new Cyriro.Mobile.Application.Support.InternalExceptions.InvalidStepException("PreviousJobInstanceStep not found in the database");
                }
            }

            // Starts location updates so a later CompleteAsync can read a fix. PauseStepAsync
            // stops them again.
            _locationProvider.StartLocationUpdates();

            DateTime now = _dateTimeProvider.GetCurrentDateTime();

            // Null for anything that is not a loop form step. GetPreviousStepAsync relies on that
            // null to tell non-loop steps apart.
            var loopIteration = await GetLoopIterationAsync(stepBase, jobInstanceId, stepNumber);

            // A new step starts as Unmodified with the step definition's default values. Metadata
            // is never null: it holds a single "tags" entry when Tags is non-empty and is
            // otherwise an empty dictionary.
            var step = new JobInstanceStepModel
            {
                JobInstanceStepId = Guid.NewGuid(),
                JobInstanceId = jobInstanceId,
                StepId = stepBase.StepId,
                StepType = stepBase.StepType,
                StepTitle = stepBase.Title,
                StepDescription = stepBase.Description,
                PreviousJobInstanceStepId = previousJobInstanceStepId,
                StepNumber = stepNumber,
                Created = now,
                Updated = now,
                StepStatus = JobInstanceStepStatus.Unmodified,
                UserId = _appState.GetUserId(),
                UserName = _appState.GetNameOrUsername(true),
                Values = stepBase.GetDefaultValues(),
                LoopIteration = loopIteration,
                Metadata = !string.IsNullOrEmpty(stepBase.Tags) ? new Dictionary<string, string> { { "tags", stepBase.Tags } } : new Dictionary<string, string>()
            };

            await _jobInstanceStepRepository.StoreAsync(step);

            return step;
        }

        /// <summary>
        /// Records a Start time event at the current time and switches location updates back on
        /// before saving.
        /// </summary>
        public async Task ResumeStepAsync(Guid jobInstanceStepId)
        {
            ValidateJobInstanceStepId(jobInstanceStepId);

            var step = await GetStep(jobInstanceStepId);
            if (step == null)
            {
                throw new Cyriro.Mobile.Application.Support.InternalExceptions.InvalidStepException("JobInstanceStep not found in the database");
            }

            _locationProvider.StartLocationUpdates();

            DateTime now = _dateTimeProvider.GetCurrentDateTime();
            step.TimeEvents.Add(now, TimeEvent.TimeEventStatus.Start);
            step.Updated = now;
            step.UserId = _appState.GetUserId();
            step.UserName = _appState.GetNameOrUsername(true);

            await _jobInstanceStepRepository.UpdateAsync(step);
        }

        /// <summary>
        /// Counterpart of ResumeStepAsync: it stops location updates and records a Stop time event.
        /// </summary>
        public async Task PauseStepAsync(Guid jobInstanceStepId)
        {
            ValidateJobInstanceStepId(jobInstanceStepId);

            var step = await GetStep(jobInstanceStepId);
            if (step == null)
            {
                throw new Cyriro.Mobile.Application.Support.InternalExceptions.InvalidStepException("JobInstanceStep not found in the database");
            }

            _locationProvider.StopLocationUpdates();

            var now = _dateTimeProvider.GetCurrentDateTime();
            step.TimeEvents.Add(now, TimeEvent.TimeEventStatus.Stop);
            step.Updated = now;
            step.UserId = _appState.GetUserId();
            step.UserName = _appState.GetNameOrUsername(true);

            await _jobInstanceStepRepository.UpdateAsync(step);
        }

        /// <summary>
        /// Replaces every listed field with the given argument, including nulls. For example,
        /// passing a null approvalId clears an approval that was stored before.
        /// </summary>
        public async Task UpdateValuesAsync(Guid jobInstanceStepId, string[] values, string[] valueResourceIds, string notes, Guid? approvalId, ApprovalStatus? approvalStatus, IDictionary<string, string> metadata)
        {
            ValidateJobInstanceStepId(jobInstanceStepId);

            var jobInstanceStepModel = await GetStep(jobInstanceStepId);
            if (jobInstanceStepModel == null)
            {
                throw new Cyriro.Mobile.Application.Support.InternalExceptions.InvalidStepException("JobInstanceStep not found in the database");
            }

            DateTime now = _dateTimeProvider.GetCurrentDateTime();

            jobInstanceStepModel.Values = values;
            jobInstanceStepModel.ValueResourceIds = valueResourceIds;
            jobInstanceStepModel.Notes = notes;
            jobInstanceStepModel.ApprovalId = approvalId;
            jobInstanceStepModel.ApprovalStatus = approvalStatus;
            jobInstanceStepModel.Metadata = metadata;
            jobInstanceStepModel.Updated = now;
            jobInstanceStepModel.UserId = _appState.GetUserId();
            jobInstanceStepModel.UserName = _appState.GetNameOrUsername(true);

            await _jobInstanceStepRepository.UpdateAsync(jobInstanceStepModel);
        }

        /// <summary>
        /// Loop steps, which have a non-null LoopIteration, get their previous step from a
        /// repository lookup by job instance, StepId and StepNumber. Other steps follow their
        /// PreviousJobInstanceStepId link and throw when it is unset.
        /// </summary>
        public async Task<JobInstanceStepModel> GetPreviousStepAsync(Guid jobInstanceStepId)
        {
            ValidateJobInstanceStepId(jobInstanceStepId);

            JobInstanceStepModel step = await GetStep(jobInstanceStepId);
            JobInstanceStepModel prevStep = null;
            if (step.LoopIteration != null)
            {
                prevStep = await _jobInstanceStepRepository.GetPreviousStepByStepNumberAsync(step.JobInstanceId, step.StepId, step.StepNumber);
            }
            else
            {
                if (!step.PreviousJobInstanceStepId.HasValue)
                {
                    throw new Cyriro.Mobile.Application.Support.InternalExceptions.InvalidStepException("PreviousJobInstanceStepId is null");
                }

                prevStep = await GetStep(step.PreviousJobInstanceStepId.Value);
            }

            return prevStep;
        }

        /// <summary>
        /// Passes straight through to the repository without validating its arguments.
        /// </summary>
        public async Task<JobInstanceStepModel> GetLatestStepAsync(Guid stepId, Guid jobInstanceId, int stepNumber)
        {
            return await _jobInstanceStepRepository.GetLatestStepAsync(stepId, jobInstanceId, stepNumber);
        }

        /// <summary>
        /// Passes straight through to the repository. loopIteration may be null.
        /// </summary>
        public async Task<JobInstanceStepModel> GetLatestLoopAsync(Guid stepId, Guid jobInstanceId, int? loopIteration, int stepNumber)
        {
            return await _jobInstanceStepRepository.GetLatestLoopAsync(stepId, jobInstanceId, loopIteration, stepNumber);
        }

        /// <summary>
        /// Every model's ids are validated before anything is written. The choice between insert
        /// and update covers the whole list: if even one ChildStepId is empty, all of them are
        /// inserted and receive new ids. For example, with three models of which one has an empty
        /// id, all three are stored as new rows.
        /// </summary>
        public async Task InsertOrUpdateChildStepDataAsync(IList<ChildStepModel> childStepModels)
        {
            foreach (var childStepModel in childStepModels)
            {
                ValidateJobInstanceStepId(childStepModel.JobInstanceStepId);
                ValidateJobInstanceId(childStepModel.JobInstanceId);
            }

            if (childStepModels.Any(x => x.ChildStepId == Guid.Empty))
            {
                await InsertFormStepValuesAsync(childStepModels);
            }
            else
            {
                await UpdateFormStepValuesAsync(childStepModels);
            }
        }

        /// <summary>
        /// Returns the child steps stored under the given parent step id.
        /// </summary>
        public async Task<IList<ChildStepModel>> GetChildStepsAsync(Guid jobInstanceStepId)
        {
            ValidateJobInstanceStepId(jobInstanceStepId);

            return await _childStepRepository.GetAllChildStepsAsync(jobInstanceStepId);
        }

        /// <summary>
        /// Returns null when the step does not exist. Otherwise the repository counts iterations
        /// for the step's StepId, job instance and StepNumber.
        /// </summary>
        public async Task<int?> GetTotalLoopIterationsAsync(Guid jobInstanceStepId)
        {
            ValidateJobInstanceStepId(jobInstanceStepId);

            int? totalLoopIterations = null;

            JobInstanceStepModel step = await GetStep(jobInstanceStepId);
            if (step != null)
            {
                totalLoopIterations = await _jobInstanceStepRepository.GetTotalLoopIterationsAsync(step.StepId, step.JobInstanceId, step.StepNumber);
            }

            return totalLoopIterations;
        }

        /// <summary>
        /// Cancels one loop iteration, closes the gap in the numbering and returns the iteration to
        /// show next. For example, cancelling iteration 2 of four when the repository returns
        /// iterations 3 and 4: iteration 3 becomes 2 and takes over the cancelled step's previous
        /// link, 4 becomes 3, and 2 is returned. Cancelling iteration 4 with nothing after it
        /// returns 3.
        /// </summary>
        public async Task<int?> CancelLoopStepAsync(Guid jobInstanceStepId, Guid nextStepId)
        {
            JobInstanceStepModel loopStepToCancel = await GetStep(jobInstanceStepId);

            List<JobInstanceStepModel> stepsToUpdate = new List<JobInstanceStepModel>();

            IList<JobInstanceStepModel> loopIterationsAfterLoopStepToCancel = await _jobInstanceStepRepository.GetLoopIterationsToUpdateAsync(loopStepToCancel);

            // Cancelling the only, first iteration writes nothing at all and returns null.
            if (loopStepToCancel.LoopIteration == 1 && !loopIterationsAfterLoopStepToCancel.Any())
            {
                return null;
            }

            DateTime nowdate;

            // Runs in ascending order. Only the direct successor is relinked, because later
            // iterations still point at their own predecessors.
            foreach (var loopIteration in loopIterationsAfterLoopStepToCancel.OrderBy(x => x.LoopIteration))
            {
                if (loopIteration.LoopIteration == loopStepToCancel.LoopIteration + 1)
                {
                    loopIteration.PreviousJobInstanceStepId = loopStepToCancel.PreviousJobInstanceStepId;
                }

                // Every later iteration moves down by one, so the numbering stays contiguous after
                // the removal.
                loopIteration.LoopIteration--;

                stepsToUpdate.Add(loopIteration);
            }

            int? nextLoopIteration;
            if (stepsToUpdate.Any())
            {
                // After the decrement, the lowest number belongs to the former direct successor.
                nextLoopIteration = stepsToUpdate.OrderBy(x => x.LoopIteration).First().LoopIteration;
            }
            else
            {
                // The cancelled iteration was the last one, so the iteration before it is the next
                // to show.
                nextLoopIteration = loopStepToCancel.LoopIteration - 1;

                JobInstanceStepModel nextStep = null;
                // The step after the loop is looked up at StepNumber + 1. When it exists and is
                // not cancelled, it is relinked past the cancelled iteration.
                if (!nextStepId.IsEmpty())
                {
                    nextStep = await GetLatestStepAsync(nextStepId, loopStepToCancel.JobInstanceId, loopStepToCancel.StepNumber + 1);
                }

                if (nextStep != null && nextStep.StepStatus != JobInstanceStepStatus.Cancelled)
                {
                    nextStep.PreviousJobInstanceStepId = loopStepToCancel.PreviousJobInstanceStepId;
                    stepsToUpdate.Add(nextStep);
                }
            }

            nowdate = _dateTimeProvider.GetCurrentDateTime();
            loopStepToCancel.StepStatus = JobInstanceStepStatus.Cancelled;
            loopStepToCancel.Cancelled = nowdate;
            loopStepToCancel.Updated = nowdate;
            loopStepToCancel.UserId = _appState.GetUserId();
            loopStepToCancel.UserName = _appState.GetNameOrUsername(true);

            // The cancelled step is added last, and all changes are written in a single
            // UpdateAllAsync call.
            stepsToUpdate.Add(loopStepToCancel);

            await _jobInstanceStepRepository.UpdateAllAsync(stepsToUpdate);

            return nextLoopIteration;
        }

        /// <summary>
        /// Rebuilds the loop iterations the repository reports for recreation as new records,
        /// together with their child steps, and returns the last new iteration, or null when there
        /// is none. For example, iterations 1, 2 and 3 become new records A, B and C. A links to
        /// previousJobInstanceStepId, B links to A and C links to B. A and B are Complete, and C is
        /// Unmodified and returned.
        /// </summary>
        public async Task<JobInstanceStepModel> CheckForCancelledLoopStepsAndRecreateAsync(Guid stepId, Guid jobInstanceId, int stepNumber, Guid previousJobInstanceStepId)
        {
            JobInstanceStepModel lastIteration = null;

            IList<JobInstanceStepModel> loopIterationsToRecreate = await _jobInstanceStepRepository.GetLoopIterationsToRecreateAsync(stepId, jobInstanceId, stepNumber);
            if (loopIterationsToRecreate != null && loopIterationsToRecreate.Any())
            {
                List<JobInstanceStepModel> newLoopIterations = new List<JobInstanceStepModel>(loopIterationsToRecreate.Count);
                List<ChildStepModel> newChildSteps = new List<ChildStepModel>();

                Guid newPreviousJobInstanceStepId = previousJobInstanceStepId;

                // One timestamp and one user snapshot are shared by every record created in this
                // call.
                DateTime now = _dateTimeProvider.GetCurrentDateTime();
                string userName = _appState.GetNameOrUsername(true);
                string userId = _appState.GetUserId();

                foreach (var loopIteration in loopIterationsToRecreate.OrderBy(x => x.LoopIteration))
                {
                    // A new id is generated each time. LoopIteration, Values and Metadata are
                    // taken from the old record.
                    JobInstanceStepModel newLoopStep = new JobInstanceStepModel
                    {
                        JobInstanceStepId = Guid.NewGuid(),
                        JobInstanceId = jobInstanceId,
                        StepId = stepId,
                        StepType = loopIteration.StepType,
                        StepTitle = loopIteration.StepTitle,
                        StepDescription = loopIteration.StepDescription,
                        PreviousJobInstanceStepId = newPreviousJobInstanceStepId,
                        StepNumber = stepNumber,
                        Created = now,
                        Updated = now,
                        StepStatus = JobInstanceStepStatus.Complete,
                        UserId = userId,
                        UserName = userName,
                        Values = loopIteration.Values,
                        ValueResourceIds = loopIteration.ValueResourceIds,
                        LoopIteration = loopIteration.LoopIteration,
                        Metadata = loopIteration.Metadata
                    };

                    newLoopIterations.Add(newLoopStep);
                    // Each new iteration becomes the previous step of the next one, which forms
                    // the chain.
                    newPreviousJobInstanceStepId = newLoopStep.JobInstanceStepId;

                    // Child steps are read from the old iteration's id and re-parented to the new
                    // record's id.
                    IList<ChildStepModel> childSteps = await GetChildStepsAsync(loopIteration.JobInstanceStepId);

                    foreach (var childStep in childSteps)
                    {
                        ChildStepModel newChildStep = new ChildStepModel
                        {
                            JobInstanceStepId = newLoopStep.JobInstanceStepId,
                            JobInstanceId = jobInstanceId,
                            StepId = childStep.StepId,
                            StepType = childStep.StepType,
                            StepTitle = childStep.StepTitle,
                            StepDescription = childStep.StepDescription,
                            StepStatus = JobInstanceStepStatus.Complete,
                            UserId = userId,
                            UserName = userName,
                            Values = childStep.Values,
                            ValueResourceIds = childStep.ValueResourceIds,
                            Metadata = childStep.Metadata
                        };

                        newChildSteps.Add(newChildStep);
                    }
                }

                // Only the final iteration is left in the Unmodified status that StartAsync also
                // gives new steps. The earlier ones stay Complete.
                newLoopIterations.Last().StepStatus = JobInstanceStepStatus.Unmodified;

                // Parent records are stored before their child steps. InsertFormStepValuesAsync
                // assigns the children's ChildStepId, Created and Updated.
                await _jobInstanceStepRepository.StoreAllAsync(newLoopIterations);
                await InsertFormStepValuesAsync(newChildSteps);

                lastIteration = newLoopIterations.Last();
            }

            return lastIteration;
        }

        /// <summary>
        /// Joins the Values of every step the repository matches to this one with commas, skipping
        /// steps whose Values is null. For example, ["a","b"] and ["c"] give "a,b,c", and no values
        /// give an empty string.
        /// </summary>
        public async Task<string> GetValuesFromAllStepsWithStepIdAsync(JobInstanceStepModel jobInstanceStepModel)
        {
            var steps = await _jobInstanceStepRepository.GetJobInstanceStepsMatchingStepIdAsync(jobInstanceStepModel);
            return string.Join(",", GetValuesFromAllSteps(steps));
        }

        /// <summary>
        /// Rejects a null or empty URL, then returns the API task directly without awaiting it.
        /// </summary>
        public Task<GetApiResult<DynamicUrlResult>> GetDynamicUrlResultsAsync(string dynamicUrl, CancellationToken cancellationToken)
        {
            Exception.Throw.IfNullOrEmpty(dynamicUrl, nameof(dynamicUrl));

            return _dynamicUrlApi.GetDynamicUrlResultsAsync(dynamicUrl, cancellationToken);
        }

        /// <summary>
        /// Flattens the Values arrays in list order.
        /// </summary>
        private IList<string> GetValuesFromAllSteps(IList<JobInstanceStepModel> jobInstanceStepModels)
        {
            var values = new List<string>();
            jobInstanceStepModels.ToList().ForEach(x => { if (x.Values != null) values.AddRange(x.Values); });
            return values;
        }

        /// <summary>
        /// Only a form step flagged IsLoopStep gets a number, which is the repository's next
        /// iteration for that StepId, job instance and step number. Every other step gets null.
        /// </summary>
        private async Task<int?> GetLoopIterationAsync(IStepBase stepBase, Guid jobInstanceId, int stepNumber)
        {
            int? loopIteration = null;
            if (stepBase is IFormStep formStep && formStep.IsLoopStep)
            {
                loopIteration = await _jobInstanceStepRepository.GetNextLoopIterationAsync(stepBase.StepId, jobInstanceId, stepNumber);
            }

            return loopIteration;
        }

        /// <summary>
        /// Changes the caller's models in place: each receives a fresh ChildStepId, overwriting any
        /// existing one, and all share one Created and Updated time before a single batch store.
        /// </summary>
        private async Task InsertFormStepValuesAsync(IList<ChildStepModel> childStepModels)
        {
            DateTime now = _dateTimeProvider.GetCurrentDateTime();
            foreach (var childStep in childStepModels)
            {
                childStep.ChildStepId = Guid.NewGuid();
                childStep.Created = now;
                childStep.Updated = now;
            }

            await _childStepRepository.StoreAllAsync(childStepModels);
        }

        /// <summary>
        /// Loads each stored child by its id and copies over only Values and ValueResourceIds.
        /// Other fields on the incoming models are ignored. Lookups run one after another and end
        /// in a single batch update.
        /// </summary>
        private async Task UpdateFormStepValuesAsync(IList<ChildStepModel> childStepModels)
        {
            var now = _dateTimeProvider.GetCurrentDateTime();

            var childSteps = new List<ChildStepModel>(childStepModels.Count());

            foreach (var child in childStepModels)
            {
                var childStepModel = await _childStepRepository.GetChildStepByChildStepIdAsync(child.ChildStepId);
                childStepModel.Updated = now;
                childStepModel.Values = child.Values;
                childStepModel.ValueResourceIds = child.ValueResourceIds;
                childSteps.Add(childStepModel);
            }

            await _childStepRepository.UpdateAllAsync(childSteps);
        }

        /// <summary>
        /// Besides rejecting an empty job instance id, this also throws if the step repository was
        /// not supplied.
        /// </summary>
        private void ValidateJobInstanceId(Guid jobInstanceId)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobInstanceId, nameof(jobInstanceId));
            Exception.Throw.IfNull(_jobInstanceStepRepository, nameof(_jobInstanceStepRepository));
        }

        /// <summary>
        /// Returns whatever the repository finds, possibly null. Most callers throw
        /// InvalidStepException on null.
        /// </summary>
        private async Task<JobInstanceStepModel> GetStep(Guid jobInstanceStepId)
        {
            return await _jobInstanceStepRepository.GetJobInstanceStepByJobInstanceStepIdAsync(jobInstanceStepId);
        }

        /// <summary>
        /// Rejects an empty step id and a missing step repository before any repository call is
        /// made.
        /// </summary>
        private void ValidateJobInstanceStepId(Guid jobInstanceStepId)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobInstanceStepId, nameof(jobInstanceStepId));
            Exception.Throw.IfNull(_jobInstanceStepRepository, nameof(_jobInstanceStepRepository));
        }

    }
}
