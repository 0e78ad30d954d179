/*
 * Processing report for a job version, with completion and error as two independent flags.
 */
using System;

namespace Cyriro.Mobile.Application.Support.Messenger.Messages
{
    public class FileProcessingMessage
    {
        public Guid VersionId { get; set; }

        public Guid JobId { get; set; }

        public bool IsProcessingComplete { get; set; }

        public bool HasError { get; set; }
    }
}
