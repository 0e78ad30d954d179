/*
 * Publishes events for one job version's workflow file download: start, progress, finish,
 * cancellation, exceptions and processing state.
 */
using System;

namespace WorkfloPlus.Core.WebApi.WorkflowFiles
{
	public interface IWorkflowFileMessaging
	{
		void PublishDownloadStartedMessage(Guid jobId, Guid versionId);

		void PublishDownloadProgressMessage(Guid jobId, Guid versionId, int percentageComplete);

		void PublishDownloadFinishedMessage(Guid jobId, Guid versionId, int percentageComplete);

		void PublishDownloadException(Guid jobId, Guid versionId, Exception ex);

		/// <summary>
		/// Two flags report whether processing has finished and whether it hit an error.
		/// </summary>
		void PublishFileProcessingMessage(Guid jobId, Guid versionId, bool isProcessingComplete, bool hasError);

		void PublishDownloadCancelledMessage(Guid jobId, Guid versionId);
	}
}
