/*
 * Download states with implicit values from 0 for InProgress up to 7 for HasError.
 */
namespace Cyriro.Mobile.Application.Support.Messenger.Messages
{
    public enum FileDownloadStatus
    {
        InProgress,
        Finished,
        Failed,
        Cancelled,
        Downloading,
        Completed,
        Error,
        HasError
    }
}
