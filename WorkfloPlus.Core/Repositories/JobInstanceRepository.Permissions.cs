using System;
using System.Collections.Generic;
using System.Linq;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Job;
using WorkfloPlus.Core.Repositories.TableModels;

namespace WorkfloPlus.Core.Repositories
{
    public partial class JobInstanceRepository
    {
        public IEnumerable<JobInstanceModel> GetAllJobInstances(IDataStoreTransaction transaction = null)
        {
            var jobInstances = _dataStore.Read<JobInstanceTableModel>(transaction);

            return GetJobInstancesFilteredByAccessPermissions(jobInstances, transaction);
        }

        /// <summary>
        /// Maps the rows to models, leaving out instances of workflows the user no longer has
        /// access to: those whose job row is soft-deleted. Instances whose workflow has not been
        /// synced (no job row) are kept.
        /// </summary>
        private IEnumerable<JobInstanceModel> GetJobInstancesFilteredByAccessPermissions(
            IEnumerable<JobInstanceTableModel> jobInstances,
            IDataStoreTransaction transaction = null)
        {
            var withdrawnJobIds = new HashSet<Guid>(_dataStore
                .Read<JobTableModel>(x => x.IsDeleted, transaction)
                .Select(x => x.Id));

            return jobInstances
                .Where(x => !withdrawnJobIds.Contains(x.JobId))
                .Select(x => _mapper.Map<JobInstanceModel>(x))
                .ToList();
        }
    }
}
