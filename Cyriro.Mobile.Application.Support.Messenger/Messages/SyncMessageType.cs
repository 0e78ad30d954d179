/*
 * Started and finished pairs for user data and for the whole sync, values 0 to 3.
 */
namespace Cyriro.Mobile.Application.Support.Messenger.Messages
{
    public enum SyncMessageType
    {
        UserDataStarted,
        UserDataFinished,
        SyncStarted,
        SyncComplete
    }
}
