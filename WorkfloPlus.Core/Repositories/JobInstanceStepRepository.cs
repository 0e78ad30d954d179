using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Exception = Cyriro.Mobile.Application.Support.Error.Exception;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.Repositories.TableModels;

namespace WorkfloPlus.Core.Repositories
{
    /// <summary>
    /// Reads and writes job instance steps. A row is one visit of a step at a position
    /// (StepNumber) in the instance's path; loop iterations share StepId and StepNumber and are
    /// told apart by LoopIteration. Cancelled rows are kept as history and, except where a method
    /// says otherwise, are left out of the queries.
    /// </summary>
    public class JobInstanceStepRepository : IJobInstanceStepRepository
    {
        private readonly IDataStoreAsync _dataStoreAsync;
        private readonly IDataStore _dataStore;
        private readonly IMapper _mapper;

        public JobInstanceStepRepository(IDataStoreAsync dataStoreAsync, IDataStore dataStore, IMapper mapper)
        {
            _dataStoreAsync = dataStoreAsync;
            _dataStore = dataStore;
            _mapper = mapper;
        }

        public async Task StoreAsync(JobInstanceStepModel jobInstanceStep)
        {
            if (!await _dataStoreAsync.InsertAsync(ToTableModel(jobInstanceStep)))
            {
                throw new DataStoreException("Unknown error saving job instance step to the database");
            }
        }

        public async Task StoreAllAsync(IList<JobInstanceStepModel> jobInstanceSteps)
        {
            if (!await _dataStoreAsync.InsertAllAsync(ToTableModels(jobInstanceSteps)))
            {
                throw new DataStoreException("Unknown error saving job instance steps to the database");
            }
        }

        public void Store(JobInstanceStepModel jobInstanceStep, IDataStoreTransaction transaction = null)
        {
            if (!_dataStore.Insert(ToTableModel(jobInstanceStep), transaction))
            {
                throw new DataStoreException("Unknown error saving job instance step to the database");
            }
        }

        public async Task UpdateAsync(JobInstanceStepModel jobInstanceStep)
        {
            if (!await _dataStoreAsync.UpdateAsync(ToTableModel(jobInstanceStep)))
            {
                throw new DataStoreException("Unknown error updating job instance step in the database");
            }
        }

        public void Update(JobInstanceStepModel jobInstanceStep, IDataStoreTransaction transaction = null)
        {
            if (!_dataStore.Update(ToTableModel(jobInstanceStep), transaction))
            {
                throw new DataStoreException("Unknown error updating job instance step in the database");
            }
        }

        public async Task UpdateAllAsync(IList<JobInstanceStepModel> jobInstanceStepModels)
        {
            if (!await _dataStoreAsync.UpdateAllAsync(ToTableModels(jobInstanceStepModels)))
            {
                throw new DataStoreException("Unknown error updating job instance steps in the database");
            }
        }

        public async Task<IList<JobInstanceStepModel>> GetAllJobInstanceStepsAsync()
        {
            return ToModels(await _dataStoreAsync.ReadAsync<JobInstanceStepTableModel>());
        }

        /// <summary>
        /// Every row of the instance, cancelled ones included, in path order.
        /// </summary>
        public async Task<IList<JobInstanceStepModel>> GetAllJobInstanceStepsAsync(Guid jobInstanceId)
        {
            var steps = await _dataStoreAsync.ReadAsync<JobInstanceStepTableModel>(x => x.JobInstanceId == jobInstanceId);
            return ToModels(steps.OrderBy(x => x.StepNumber).ThenBy(x => x.LoopIteration ?? 0).ThenBy(x => x.Created));
        }

        public async Task<JobInstanceStepModel> GetJobInstanceStepByJobInstanceStepIdAsync(Guid jobInstanceStepId)
        {
            return ToModel(await _dataStoreAsync.FindAsync<JobInstanceStepTableModel>(jobInstanceStepId));
        }

        public JobInstanceStepModel GetJobInstanceStepByJobInstanceStepId(Guid jobInstanceStepId, IDataStoreTransaction transaction = null)
        {
            return ToModel(_dataStore.Find<JobInstanceStepTableModel>(jobInstanceStepId, transaction));
        }

        /// <summary>
        /// The live rows further along the path than the given step. A non-loop step is included
        /// itself (with anything else at its position); a loop iteration keeps its own row and the
        /// other iterations.
        /// </summary>
        public async Task<IList<JobInstanceStepModel>> GetJobInstanceStepsToCancelAsync(JobInstanceStepModel currentStep)
        {
            Exception.Throw.IfNull(currentStep, nameof(currentStep));
            var steps = await ReadLiveStepsAsync(currentStep.JobInstanceId);
            return ToModels(steps
                .Where(x => x.StepNumber > currentStep.StepNumber
                            || (currentStep.LoopIteration == null && x.StepNumber == currentStep.StepNumber))
                .OrderBy(x => x.StepNumber));
        }

        /// <summary>
        /// The open (InProgress) row furthest along the path, or null when none is open.
        /// </summary>
        public async Task<JobInstanceStepModel> GetCurrentStep(Guid jobInstanceId)
        {
            var steps = await _dataStoreAsync.ReadAsync<JobInstanceStepTableModel>(
                x => x.JobInstanceId == jobInstanceId && x.StepStatus == JobInstanceStepStatus.InProgress);
            return ToModel(steps
                .OrderByDescending(x => x.StepNumber)
                .ThenByDescending(x => x.LoopIteration ?? 0)
                .ThenByDescending(x => x.Created)
                .FirstOrDefault());
        }

        /// <summary>
        /// The newest row of the step at this position. A cancelled non-loop row is returned (so
        /// its answers can be restored), but cancelled loop iterations are not: those are
        /// recreated through GetLoopIterationsToRecreateAsync.
        /// </summary>
        public async Task<JobInstanceStepModel> GetLatestStepAsync(Guid stepId, Guid jobInstanceId, int stepNumber)
        {
            var steps = await ReadStepAsync(stepId, jobInstanceId);
            return ToModel(steps
                .Where(x => x.StepNumber == stepNumber
                            && (x.LoopIteration == null || x.StepStatus != JobInstanceStepStatus.Cancelled))
                .OrderByDescending(x => x.Created)
                .ThenByDescending(x => x.LoopIteration ?? 0)
                .FirstOrDefault());
        }

        public async Task<bool> DeleteAllJobInstanceStepsForJobInstanceIdAsync(Guid jobInstanceId)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobInstanceId, nameof(jobInstanceId));
            var steps = await _dataStoreAsync.ReadAsync<JobInstanceStepTableModel>(x => x.JobInstanceId == jobInstanceId);
            return await _dataStoreAsync.DeleteAsync(steps);
        }

        public bool DeleteAllJobInstanceStepsForJobInstanceId(Guid jobInstanceId, IDataStoreTransaction transaction = null)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobInstanceId, nameof(jobInstanceId));
            var steps = _dataStore.Read<JobInstanceStepTableModel>(x => x.JobInstanceId == jobInstanceId, transaction);
            return _dataStore.Delete(steps, transaction);
        }

        /// <summary>
        /// One more than the highest live iteration at this position (1 for the first); null when
        /// the step's live rows there are not loop iterations.
        /// </summary>
        public async Task<int?> GetNextLoopIterationAsync(Guid stepId, Guid jobInstanceId, int stepNumber)
        {
            var steps = (await ReadLiveStepAsync(stepId, jobInstanceId, stepNumber)).ToList();
            if (steps.Any(x => x.LoopIteration == null))
            {
                return null;
            }

            return (steps.Max(x => x.LoopIteration) ?? 0) + 1;
        }

        /// <summary>
        /// The newest live row of the given iteration at this position.
        /// </summary>
        public async Task<JobInstanceStepModel> GetLatestLoopAsync(Guid stepId, Guid jobInstanceId, int? loopIteration, int stepNumber)
        {
            var steps = await ReadLiveStepAsync(stepId, jobInstanceId, stepNumber);
            return ToModel(steps
                .Where(x => x.LoopIteration == loopIteration)
                .OrderByDescending(x => x.Created)
                .FirstOrDefault());
        }

        /// <summary>
        /// The newest live row at the nearest position before stepNumber, i.e. the step that led
        /// into the loop stepId sits in.
        /// </summary>
        public async Task<JobInstanceStepModel> GetPreviousStepByStepNumberAsync(Guid jobInstanceId, Guid stepId, int stepNumber)
        {
            var steps = await ReadLiveStepsAsync(jobInstanceId);
            return ToModel(steps
                .Where(x => x.StepNumber < stepNumber)
                .OrderByDescending(x => x.StepNumber)
                .ThenByDescending(x => x.Created)
                .FirstOrDefault());
        }

        /// <summary>
        /// The number of the last live iteration at this position.
        /// </summary>
        public async Task<int?> GetTotalLoopIterationsAsync(Guid stepId, Guid jobInstanceId, int stepNumber)
        {
            var steps = await ReadLiveStepAsync(stepId, jobInstanceId, stepNumber);
            return steps.Max(x => x.LoopIteration);
        }

        /// <summary>
        /// Live iterations of the same loop after the given one, in iteration order.
        /// </summary>
        public async Task<IList<JobInstanceStepModel>> GetLoopIterationsToUpdateAsync(JobInstanceStepModel jobInstanceStepModel)
        {
            Exception.Throw.IfNull(jobInstanceStepModel, nameof(jobInstanceStepModel));
            var steps = await ReadLiveStepAsync(jobInstanceStepModel.StepId, jobInstanceStepModel.JobInstanceId, jobInstanceStepModel.StepNumber);
            return ToModels(steps
                .Where(x => x.LoopIteration > jobInstanceStepModel.LoopIteration)
                .OrderBy(x => x.LoopIteration));
        }

        /// <summary>
        /// The iterations at this position that were cancelled together most recently (one row per
        /// iteration number, in iteration order). Iterations deleted one by one earlier are not
        /// brought back.
        /// </summary>
        public async Task<IList<JobInstanceStepModel>> GetLoopIterationsToRecreateAsync(Guid stepId, Guid jobInstanceId, int stepNumber)
        {
            var cancelled = (await ReadStepAsync(stepId, jobInstanceId))
                .Where(x => x.StepNumber == stepNumber && x.LoopIteration != null && x.StepStatus == JobInstanceStepStatus.Cancelled)
                .ToList();
            var lastCancelled = cancelled.Max(x => x.Cancelled);

            return ToModels(cancelled
                .Where(x => x.Cancelled == lastCancelled)
                .GroupBy(x => x.LoopIteration)
                .Select(g => g.OrderByDescending(x => x.Created).First())
                .OrderBy(x => x.LoopIteration));
        }

        /// <summary>
        /// Live rows of the same step earlier in the path than the given row (e.g. the previous
        /// visits of a checklist), in path order.
        /// </summary>
        public async Task<IList<JobInstanceStepModel>> GetJobInstanceStepsMatchingStepIdAsync(JobInstanceStepModel currentStep)
        {
            Exception.Throw.IfNull(currentStep, nameof(currentStep));
            var steps = await ReadStepAsync(currentStep.StepId, currentStep.JobInstanceId);
            return ToModels(steps
                .Where(x => x.StepStatus != JobInstanceStepStatus.Cancelled
                            && x.StepNumber < currentStep.StepNumber
                            && x.Id != currentStep.JobInstanceStepId)
                .OrderBy(x => x.StepNumber));
        }

        private async Task<IEnumerable<JobInstanceStepTableModel>> ReadLiveStepsAsync(Guid jobInstanceId)
        {
            return (await _dataStoreAsync.ReadAsync<JobInstanceStepTableModel>(x => x.JobInstanceId == jobInstanceId))
                .Where(x => x.StepStatus != JobInstanceStepStatus.Cancelled);
        }

        private Task<IList<JobInstanceStepTableModel>> ReadStepAsync(Guid stepId, Guid jobInstanceId)
        {
            return _dataStoreAsync.ReadAsync<JobInstanceStepTableModel>(x => x.JobInstanceId == jobInstanceId && x.StepId == stepId);
        }

        private async Task<IEnumerable<JobInstanceStepTableModel>> ReadLiveStepAsync(Guid stepId, Guid jobInstanceId, int stepNumber)
        {
            return (await ReadStepAsync(stepId, jobInstanceId))
                .Where(x => x.StepNumber == stepNumber && x.StepStatus != JobInstanceStepStatus.Cancelled);
        }

        private JobInstanceStepModel ToModel(JobInstanceStepTableModel tableModel)
        {
            return tableModel == null ? null : _mapper.Map<JobInstanceStepModel>(tableModel);
        }

        private IList<JobInstanceStepModel> ToModels(IEnumerable<JobInstanceStepTableModel> tableModels)
        {
            return tableModels.Select(ToModel).ToList();
        }

        private JobInstanceStepTableModel ToTableModel(JobInstanceStepModel model)
        {
            Exception.Throw.IfNull(model, nameof(model));
            var tableModel = _mapper.Map<JobInstanceStepTableModel>(model);
            CheckDataIntegrity(tableModel);
            return tableModel;
        }

        /// <summary>
        /// Checks every row before any is written, so one bad row rejects the whole list.
        /// </summary>
        private IList<JobInstanceStepTableModel> ToTableModels(IList<JobInstanceStepModel> models)
        {
            Exception.Throw.IfNull(models, nameof(models));
            return models.Select(ToTableModel).ToList();
        }

        private void CheckDataIntegrity(JobInstanceStepTableModel tableModel)
        {
            Exception.Throw.IfNullOrEmptyGuid(tableModel.Id, nameof(tableModel.Id));
            Exception.Throw.IfNullOrEmptyGuid(tableModel.JobInstanceId, nameof(tableModel.JobInstanceId));
            Exception.Throw.IfConditionTrue(tableModel.Updated == DateTime.MinValue, nameof(tableModel.Updated), "Invalid DateTime");
        }
    }
}
