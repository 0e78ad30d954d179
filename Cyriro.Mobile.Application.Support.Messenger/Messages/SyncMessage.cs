/*
 * Sync notification whose only content is its SyncMessageType stage.
 */
namespace Cyriro.Mobile.Application.Support.Messenger.Messages
{
    public class SyncMessage
    {
        public SyncMessageType MessageType { get; set; }
    }
}
