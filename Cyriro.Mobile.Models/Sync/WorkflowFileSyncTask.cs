/*
 * Identifies one workflow file to sync by its job id and version id.
 */
using System;

namespace Cyriro.Mobile.Models.Sync
{
    public class WorkflowFileSyncTask
    {
        public Guid SyncTaskId { get; set; }

        public Guid JobId { get; set; }

        public Guid VersionId { get; set; }
    }
}
