/*
 * Stores job suggestions given as web API data contracts and reads them back as the mobile model
 * type of the same name.
 */
using WorkfloPlus.Core.WebApi.Jobs.DataContracts;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Repositories
{
    public interface IJobSuggestionRepository
    {
        Task<bool> StoreAsync(IEnumerable<JobSuggestionModel> jobInstances);

        Task<IEnumerable<Cyriro.Mobile.Models.Job.JobSuggestionModel>> GetAllJobSuggestionsAsync();
    }
}
