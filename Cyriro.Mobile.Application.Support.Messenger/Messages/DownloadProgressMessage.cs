/*
 * Same progress shape as the collection message, but it identifies the download by job and version
 * Guids instead of a string id.
 */
using System;

namespace Cyriro.Mobile.Application.Support.Messenger.Messages
{
    public class DownloadProgressMessage
    {
        public float PercentComplete { get; set; }

        public Guid VersionId { get; set; }

        public Guid JobId { get; set; }

        public FileDownloadStatus DownloadStatus { get; set; }

        public bool HasError { get; set; }

        public string ErrorMessage { get; set; }
    }
}
