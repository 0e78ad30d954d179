/*
 * Plain settable message with a queued request id and two Guids for a job and its version.
 */
using System;

namespace Cyriro.Mobile.Application.Support.Messenger.Messages
{
    public class CancelWorkflowFileDownloadMessage
    {
        public string PlatformSyncQueueRequestId { get; set; }

        public Guid JobId { get; set; }

        public Guid JobVersionId { get; set; }
    }
}
