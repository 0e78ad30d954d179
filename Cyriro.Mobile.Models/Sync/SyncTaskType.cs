/*
 * Names the kinds of sync and scheduling work a task can stand for.
 */
namespace Cyriro.Mobile.Models.Sync
{
    public enum SyncTaskType
    {
        JobInstanceSyncTask,
        ResourceUploadSyncTask,
        PutDataRequest,
        DrPutDataRequest,
        ScheduledJob,
        ScheduledJobTask
    }
}
