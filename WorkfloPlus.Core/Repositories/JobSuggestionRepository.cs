/*
 * Replaces all locally stored job suggestions with a new set from the web API, and reads them back
 * as domain models. StoreAsync first checks every incoming item, then deletes every existing row.
 * It then maps each API contract to the domain JobSuggestionModel and from that to the table model
 * before inserting it. GetAllJobSuggestionsAsync maps the stored rows straight back to domain
 * models.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using Cyriro.Mobile.Application.Support.Error.Exception;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Job;
using WorkfloPlus.Core.Repositories.TableModels;

namespace WorkfloPlus.Core.Repositories {
	public class JobSuggestionRepository : IJobSuggestionRepository {
		private readonly IDataStoreAsync _dataStoreAsync;
		private readonly IMapper _mapper;

		public JobSuggestionRepository(IDataStoreAsync dataStoreAsync, IMapper mapper) {
			_dataStoreAsync = dataStoreAsync;
			_mapper = mapper;
		}

		public async Task<bool> StoreAsync(IEnumerable<WebApi.Jobs.DataContracts.JobSuggestionModel> jobSuggestions) {
			Throw.IfNull(jobSuggestions, nameof(jobSuggestions));
			// The checks run before the delete, so an item with an empty WorkflowId or null
			// Probability throws while the existing rows are still in place.
			CheckDataIntegrity(jobSuggestions);

			var storeStatus = true;

			var existingJobSuggestions = await _dataStoreAsync.ReadAsync<JobSuggestionTableModel>();
			await _dataStoreAsync.DeleteAsync(existingJobSuggestions);

			foreach (var apiModel in jobSuggestions) {
				var jobSuggestionModel = _mapper.Map<JobSuggestionModel>(apiModel);
				var tableModel = _mapper.Map<JobSuggestionTableModel>(jobSuggestionModel);
				// Once an insert returns false, the && short-circuits, so the remaining items are
				// not inserted and the method returns false.
				storeStatus = storeStatus && await _dataStoreAsync.InsertAsync(tableModel);
			}

			return storeStatus;
		}

		public async Task<IEnumerable<JobSuggestionModel>> GetAllJobSuggestionsAsync() {
			var jobSuggestions = await _dataStoreAsync.ReadAsync<JobSuggestionTableModel>();

			return _mapper.Map<IEnumerable<JobSuggestionModel>>(jobSuggestions);
		}

		private void CheckDataIntegrity(IEnumerable<WebApi.Jobs.DataContracts.JobSuggestionModel> jobSuggestionModels) {
			foreach (var jobSuggestionModel in jobSuggestionModels) {
				Throw.IfNullOrEmptyGuid(jobSuggestionModel.WorkflowId, nameof(jobSuggestionModel.WorkflowId));
				Throw.IfNull(jobSuggestionModel.Probability, nameof(jobSuggestionModel.Probability));
			}
		}
	}
}
