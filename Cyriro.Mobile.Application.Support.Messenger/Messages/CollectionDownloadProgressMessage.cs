/*
 * Progress report keyed by a string collection id, with a float percentage, a FileDownloadStatus,
 * and an error flag with text.
 */
namespace Cyriro.Mobile.Application.Support.Messenger.Messages
{
    public class CollectionDownloadProgressMessage
    {
        public float PercentComplete { get; set; }

        public string CollectionId { get; set; }

        public FileDownloadStatus DownloadStatus { get; set; }

        public bool HasError { get; set; }

        public string ErrorMessage { get; set; }
    }
}
