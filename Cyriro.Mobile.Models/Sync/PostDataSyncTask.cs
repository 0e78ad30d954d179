using System;

namespace Cyriro.Mobile.Models.Sync
{
    public class PostDataSyncTask
    {
        public Guid SyncTaskId { get; set; }

        public SyncTaskType SyncTaskType { get; set; }

        public SyncTaskStatus Status { get; set; }

        public string ArtifactId { get; set; }

        // Path below the service base, e.g. "/scheduledjobs/v1/{id}/status".
        public string RequestUrl { get; set; }

        // The request body, already serialized to JSON.
        public string DataModel { get; set; }
    }
}
