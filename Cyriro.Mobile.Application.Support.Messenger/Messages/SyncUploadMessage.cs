/*
 * Upload event tying a SyncUploadMessageType to one job instance Guid.
 */
using System;

namespace Cyriro.Mobile.Application.Support.Messenger.Messages
{
    public class SyncUploadMessage
    {
        public Guid JobInstanceId { get; set; }

        public SyncUploadMessageType MessageType { get; set; }
    }
}
