namespace Cyriro.Mobile.Application.Support.Messenger.Messages
{
    /// <summary>
    /// Per-task start and finish events come first, then AllSyncTasksFinished as the last event.
    /// </summary>
    public enum SyncUploadMessageType
    {
        JobInstanceSyncTaskStarted,
        JobInstanceSyncTaskFinished,
        ResourceUploadSyncTaskStarted,
        ResourceUploadSyncTaskFinished,
        AllSyncTasksFinished,
        Start,
        Started,
        Stop,
        Finish,
        Finished,
        Completed,
        // What ResourceService waits for: the job upload queue's Finished (nothing remains to upload).
        SyncSucceeded = Finished
    }
}
