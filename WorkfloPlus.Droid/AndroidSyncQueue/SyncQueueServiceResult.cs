/*
 * Four outcomes of a sync queue service run, differing in whether and when to retry.
 */
namespace WorkfloPlus.AndroidSyncQueue
{
    public enum SyncQueueServiceResult
    {
        Success,
        FailedShouldRetry,
        FailedNoRetry,
        FailedShouldRetryNow
    }
}
