/*
 * Writes workflows received from sync into the local job table, and deletes jobs. Each async
 * method opens a store transaction, wraps its connection in a DataStoreTransaction and calls the
 * synchronous method. That method can also be called with an existing transaction. Updating maps a
 * MyWorkflow to a JobModel through AutoMapper and stores it. Deleting hands the model to the job
 * repository.
 */
using System.Threading.Tasks;
using AutoMapper;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Job;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

namespace WorkfloPlus.Core.Services.Support
{
    public class SyncJobUpdater : ISyncJobUpdater
    {
        private readonly IMapper _mapper;
        private readonly IDataStoreAsync _dataStoreAsync;
        private readonly IJobRepository _jobRepository;

        public SyncJobUpdater(
            IMapper mapper,
            IDataStoreAsync dataStoreAsync,
            IJobRepository jobRepository)
        {
            _mapper = mapper;
            _dataStoreAsync = dataStoreAsync;
            _jobRepository = jobRepository;
        }

        public async Task UpdateJobAsync(MyWorkflow workflow)
        {
            await _dataStoreAsync.RunInTransactionAsync(connection =>
            {
                var transaction = new DataStoreTransaction()
                {
                    SQLiteConnection = connection
                };
                UpdateJob(workflow, transaction);
            });
        }

        public void UpdateJob(MyWorkflow workflow, IDataStoreTransaction transaction)
        {
            // The mapping configuration decides which workflow fields reach the job. The result
            // goes to Store with no check for an existing row in this method.
            var jobModel = _mapper.Map<JobModel>(workflow);
            _jobRepository.Store(jobModel, transaction);
        }

        public async Task DeleteJobAsync(JobModel jobModel)
        {
            await _dataStoreAsync.RunInTransactionAsync(connection =>
            {
                var transaction = new DataStoreTransaction()
                {
                    SQLiteConnection = connection
                };
                DeleteJob(jobModel, transaction);
            });
        }

        public void DeleteJob(JobModel jobModel, IDataStoreTransaction transaction)
        {
            _jobRepository.DeleteJob(jobModel, transaction);
        }
    }
}
