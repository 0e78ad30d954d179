/*
 * Declares how the work summary lists are built: workflow suggestions, unfinished and finished
 * summaries, summaries based on job models, and scheduled job summaries. The two download-status
 * methods take a list of summaries that has already been built and fill it in or adjust it.
 */
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Models.WorkSummary;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi.Scheduler.DataContracts;

namespace WorkfloPlus.Core.Controllers
{
	/// <summary>
	/// Interface for managing the state of the work summary collections
	/// </summary>
	public interface IWorkSummaryController
	{
		Task<IList<WorkflowSuggestionModel>> GetWorkflowSuggestionsAsync();

		Task<IList<WorkSummaryModel>> GetUnfinishedWorkSummariesAsync();

		Task<IList<WorkSummaryModel>> GetFinishedWorkSummariesAsync();
        
        Task<IList<WorkSummaryModel>> GetWorkSummariesBasedOnJobModelAsync();
        
        Task PopulateWorkflowFileAvailabilityAndDownloadingStatusAsync(IList<WorkSummaryModel> workSummaries);

		/// <summary>
		/// This method is synchronous. It updates a list that the getters above have already built,
		/// using a single DownloadProgressMessage.
		/// </summary>
		void UpdateWorkSummariesForDownloadProgressMessage(IList<WorkSummaryModel> workSummaries, DownloadProgressMessage downloadProgressMessage);

        Task<IList<WorkSummaryScheduledJobModel>> GetWorkSummaryScheduledJobModels();

        Task<ScheduledJobModel> GetWorkSummaryScheduledJobModelByScheduledJobId(string id);

        Task<ScheduledJobModel> ViewScheduledJobModel(string id);
    }
}
