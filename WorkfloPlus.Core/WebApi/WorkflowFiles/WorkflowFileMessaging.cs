/*
 * Wraps the event messenger to announce workflow file download and processing events. Each method
 * first requires a non-empty job id and version id, then builds and publishes one message. Most
 * methods publish a DownloadProgressMessage that differs only in status and fields; processing
 * results use FileProcessingMessage. The stream processor calls start, progress and finish in that
 * order, and the response processor calls the cancel and error methods when a download fails.
 */
namespace WorkfloPlus.Core.WebApi.WorkflowFiles
{
    using System;
    using Cyriro.Mobile.Application.Support.InternalExceptions;
    using Cyriro.Mobile.Application.Support.Error;
    using Cyriro.Mobile.Application.Support.Messenger;
    using Cyriro.Mobile.Application.Support.Messenger.Messages;
    using Exception = Cyriro.Mobile.Application.Support.Error.Exception;

    public class WorkflowFileMessaging : IWorkflowFileMessaging
    {
        /// <summary>
        /// This is the only dependency; every publish goes through it.
        /// </summary>
        private readonly IEventMessenger _eventMessenger;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowFileMessaging"/> class.
        /// </summary>
        /// <param name="eventMessenger">The event messenger.</param>
        public WorkflowFileMessaging(IEventMessenger eventMessenger)
        {
            _eventMessenger = eventMessenger;
        }

        /// <inheritdoc/>
        public void PublishDownloadStartedMessage(Guid jobId, Guid versionId)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobId, nameof(jobId));
            Exception.Throw.IfNullOrEmptyGuid(versionId, nameof(versionId));
            
            // The start message reports InProgress at 0 percent, so listeners can reset any
            // earlier progress for this version.
            var message = new DownloadProgressMessage { DownloadStatus = FileDownloadStatus.InProgress, PercentComplete = 0, VersionId = versionId, JobId = jobId };

            _eventMessenger.Publish(message);
        }

        /// <inheritdoc/>
        public void PublishDownloadProgressMessage(Guid jobId, Guid versionId, int percentageComplete)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobId, nameof(jobId));
            Exception.Throw.IfNullOrEmptyGuid(versionId, nameof(versionId));
            
            // This has the same InProgress status as the start message and passes the caller's
            // percentage through without checking its range.
            var progressMessage = new DownloadProgressMessage
            {
                DownloadStatus = FileDownloadStatus.InProgress,
                PercentComplete = percentageComplete,
                VersionId = versionId,
                JobId = jobId
            };
            _eventMessenger.Publish(progressMessage);
        }

        /// <inheritdoc/>
        public void PublishDownloadFinishedMessage(Guid jobId, Guid versionId, int percentageComplete)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobId, nameof(jobId));
            Exception.Throw.IfNullOrEmptyGuid(versionId, nameof(versionId));
            
            // Completed carries the last percentage the caller reached, which can be below 100,
            // for example 0 when the total size was never known.
            var message = new DownloadProgressMessage { DownloadStatus = FileDownloadStatus.Completed, PercentComplete = percentageComplete, VersionId = versionId, JobId = jobId };

            _eventMessenger.Publish(message);
        }

        /// <inheritdoc/>
        public void PublishDownloadException(Guid jobId, Guid versionId, System.Exception ex)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobId, nameof(jobId));
            Exception.Throw.IfNullOrEmptyGuid(versionId, nameof(versionId));
            
            // The error text joins the outer message with the inner one. For example, "Timeout"
            // with inner "Socket closed" gives "Timeout Socket closed", and with no inner
            // exception it leaves a trailing space.
            var message = new DownloadProgressMessage { DownloadStatus = FileDownloadStatus.HasError, VersionId = versionId, JobId = jobId, HasError = true, ErrorMessage = $"{ex.Message} {ex.InnerException?.Message}" };

            _eventMessenger.Publish(message);
        }

        /// <inheritdoc/>
        public void PublishFileProcessingMessage(Guid jobId, Guid versionId, bool isProcessingComplete, bool hasError)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobId, nameof(jobId));
            Exception.Throw.IfNullOrEmptyGuid(versionId, nameof(versionId));
            
            // Processing results use a different message type from downloads, with separate
            // completion and error flags.
            var message = new FileProcessingMessage { VersionId = versionId, JobId = jobId, IsProcessingComplete = isProcessingComplete, HasError = hasError };

            _eventMessenger.Publish(message);
        }

        /// <inheritdoc/>
        public void PublishDownloadCancelledMessage(Guid jobId, Guid versionId)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobId, nameof(jobId));
            Exception.Throw.IfNullOrEmptyGuid(versionId, nameof(versionId));
            
            // No percentage is set, so the message keeps the type's default for it.
            var message = new DownloadProgressMessage() { DownloadStatus = FileDownloadStatus.Cancelled, VersionId = versionId, JobId = jobId };

            _eventMessenger.Publish(message);
        }
    }
}
