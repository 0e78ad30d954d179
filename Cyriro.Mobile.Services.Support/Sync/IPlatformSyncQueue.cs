using System.Threading.Tasks;

namespace Cyriro.Mobile.Services.Support.Sync
{
    /// <summary>
    /// The platform's background job queue for sync work; the Queue*Async methods return the
    /// platform job id as text.
    /// </summary>
    public interface IPlatformSyncQueue
    {
        void QueueRefreshUserDataSyncTask();

        Task<string> QueueJobInstanceUploadSyncQueueServiceAsync();

        void QueueJobInstanceUploadSyncQueueRetryService();

        bool IsJobInstanceUploadSyncQueueServicePendingOrActive();

        Task<string> QueueResourceUploadSyncQueueServiceAsync();

        void QueueResourceUploadSyncQueueRetryService();

        bool IsResourceUploadSyncQueueServicePendingOrActive();

        Task<string> QueueDataUploadSyncQueueServiceAsync();

        void QueueDataUploadSyncQueueRetryService();

        bool IsDataUploadSyncQueueServicePendingOrActive();

        void DequeueAllTasks();

        void DequeueAllJobTasks();

        void DequeueAllResourceTasks();
    }
}
