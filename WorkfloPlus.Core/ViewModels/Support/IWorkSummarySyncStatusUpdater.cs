/*
 * Asynchronously refreshes the sync status for a list of work summaries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyriro.Mobile.Models.WorkSummary;

namespace WorkfloPlus.Core.ViewModels.Support
{
	public interface IWorkSummarySyncStatusUpdater
	{
		Task RefreshSyncStatusAsync(IList<WorkSummaryModel> workSummaries);
	}
}
