/*
 * Stores scheduled jobs as table rows, mapping them to and from the scheduler's job model with
 * AutoMapper. Reads load every row and filter in memory. A job is dropped from results only when
 * it has a report generation link whose expiry time has passed. The store, delete and update paths
 * check their argument for null before mapping.
 */
using AutoMapper;
using Cyriro.Mobile.Application.Support.Error;
using Cyriro.Mobile.Components.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WorkfloPlus.Core.Repositories.TableModels;
using WorkfloPlus.Core.WebApi.Scheduler.DataContracts;

namespace WorkfloPlus.Core.Repositories
{
    public class ScheduledJobRepository : IScheduledJobRepository
    {
        private readonly IDataStoreAsync _dataStoreAsync;
        private readonly IMapper _mapper;

        public ScheduledJobRepository(IDataStoreAsync dataStoreAsync, IMapper mapper)
        {
            _dataStoreAsync = dataStoreAsync;
            _mapper = mapper;
        }

        /// <summary>
        /// Null check runs before mapping, so a null job never reaches the mapper. The store's
        /// insert-or-update result is returned without awaiting.
        /// </summary>
        public Task<bool> StoreAsync(ScheduledJobModel scheduledJob)
        {
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfNull(scheduledJob, nameof(scheduledJob));
            var tableModel = _mapper.Map<ScheduledJobTableModel>(scheduledJob);
            return _dataStoreAsync.InsertOrUpdateAsync(tableModel);
        }

        /// <summary>
        /// The filter and mapping are deferred LINQ, so date parsing and mapping run only when the
        /// caller enumerates. Any parse exception for an unreadable expiry therefore surfaces
        /// there, not here.
        /// </summary>
        public async Task<IEnumerable<ScheduledJobModel>> GetAllScheduledJobsAsync()
        {
            static bool ReportGenerationLinkNotExpired(ScheduledJobTableModel m) 
                => DateTimeOffset.Parse(m.ReportGenerationLinkExpiresOn) >= DateTimeOffset.Now;

            var query = (await _dataStoreAsync.ReadAsync<ScheduledJobTableModel>()).Where(m =>
                (!string.IsNullOrEmpty(m.ReportGenerationLink) && ReportGenerationLinkNotExpired(m)) ||
                 string.IsNullOrEmpty(m.ReportGenerationLink));

            return query
                .Select(m => _mapper.Map<ScheduledJobModel>(m));
        }

        /// <summary>
        /// Each job's State is cast to int and must appear in states, besides passing the same
        /// link-expiry check as the parameterless overload.
        /// </summary>
        public async Task<IEnumerable<ScheduledJobModel>> GetAllScheduledJobsAsync(int[] states)
        {
            static bool ReportGenerationLinkNotExpired(ScheduledJobTableModel m) 
                => DateTimeOffset.Parse(m.ReportGenerationLinkExpiresOn) >= DateTimeOffset.Now;

            var query = (await _dataStoreAsync.ReadAsync<ScheduledJobTableModel>()).Where(m => states.Contains((int)m.State) &&
                    ((!string.IsNullOrEmpty(m.ReportGenerationLink) && ReportGenerationLinkNotExpired(m)) ||
                    string.IsNullOrEmpty(m.ReportGenerationLink)));

            return query
                .Select(m => _mapper.Map<ScheduledJobModel>(m));
        }

        /// <summary>
        /// Returns null when no row has the given job id.
        /// </summary>
        public async Task<ScheduledJobModel> GetScheduledJobByScheduledJobIdAsync(string id)
        {
            ScheduledJobModel jobModel = null;
            var job = await _dataStoreAsync.FindAsync<ScheduledJobTableModel>(j => j.JobId == id);
            if (job != null) jobModel = _mapper.Map<ScheduledJobModel>(job);

            return jobModel;
        }

        /// <summary>
        /// The delete uses the table model mapped from the argument, so its key fields must match
        /// the stored row.
        /// </summary>
        public Task DeleteAsync(ScheduledJobModel jobToDelete)
        {
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfNull(jobToDelete, nameof(jobToDelete));
            return _dataStoreAsync.DeleteAsync(_mapper.Map<ScheduledJobTableModel>(jobToDelete));
        }
    
        public async Task<bool> UpdateAsync(ScheduledJobModel jobModel)
        {
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfNull(jobModel, nameof(jobModel));
            var jobTableModel = _mapper.Map<ScheduledJobTableModel>(jobModel);
            return await _dataStoreAsync.UpdateAsync(jobTableModel);
        }
    }
}
