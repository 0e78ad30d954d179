/*
 * Checks the upload service's per-job summary of outstanding sync tasks as those tasks change
 * state. The started job instance shows one job-upload task, and a 700,000-byte photo shows two
 * resource-upload tasks. The test then fails, activates and deletes tasks directly through the
 * repositories and expects the summary counts to follow. Once no task remains, the job drops out
 * of the summary entirely.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyriro.Mobile.Models.Sync;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.Services.Support;
using WorkfloPlus.Tests.Doubles;
using Xunit;

namespace WorkfloPlus.Tests.Core
{
    [Collection("Core")]
    public class UploadServiceTests
    {
        [Fact]
        public async Task What_is_still_waiting_to_upload_is_counted_per_job_by_kind_and_failure_until_done()
        {
            using var core = new CoreFixture();
            var instance = await core.StartAllStepsJobAsync("Pump 7");
            var controller = core.Resolve<IJobInstanceController>();
            await controller.Initialize(instance.JobInstanceId);
            await controller.StartOrResumeJobInstance();
            var photoId = Guid.NewGuid();
            // The photo must sit in the resources folder under its id with a .jpg extension before
            // its upload is queued; the first summary expects it to produce two resource tasks.
            File.WriteAllBytes(Path.Combine(core.Resolve<IResourceLocator>().GetResourcesFolderPath(), photoId + ".jpg"), new byte[700_000]);
            await core.Resolve<ISyncResourceService>().SyncUploadResourceAsync(photoId, instance.JobInstanceId);
            var jobTasks = core.Resolve<IJobInstanceSyncTaskRepository>();
            var resourceTasks = core.Resolve<IResourceUploadSyncTaskRepository>();
            var upload = core.Resolve<IUploadService>();

            var waiting = (await upload.GetSyncTaskSummariesForAllOutstandingJobInstancesAsync())[instance.JobInstanceId];
            Assert.Equal((1, 0, 2, 0), (waiting.NumJobInstanceSyncTasks, waiting.FailedJobInstanceSyncTasks,
                waiting.NumResourceUploadSyncTasks, waiting.FailedResourceUploadSyncTasks));
            Assert.Contains("ResourceUpload", core.SyncQueue.Queued);

            var jobTask = (await jobTasks.GetAllJobInstanceSyncTasksAsync()).Single();
            var blocks = await resourceTasks.GetAllResourceUploadSyncTasksAsync();
            // One job task failed, one resource task active and the other deleted; failed tasks
            // still count as outstanding as well as failed.
            await jobTasks.UpdateSyncTaskStatusAsync(jobTask.SyncTaskId, SyncTaskStatus.Failed);
            await resourceTasks.UpdateSyncTaskStatusAsync(blocks[0].SyncTaskId, SyncTaskStatus.Active);
            await resourceTasks.DeleteAsync(blocks[1].SyncTaskId);
            waiting = (await upload.GetSyncTaskSummariesForAllOutstandingJobInstancesAsync())[instance.JobInstanceId];
            Assert.Equal((1, 1, 1, 1, 0), (waiting.NumJobInstanceSyncTasks, waiting.FailedJobInstanceSyncTasks,
                waiting.NumResourceUploadSyncTasks, waiting.ActiveResourceUploadSyncTasks, waiting.FailedResourceUploadSyncTasks));

            // Removing the last task of each kind leaves nothing outstanding for this job.
            await jobTasks.Delete(jobTask.SyncTaskId);
            await resourceTasks.DeleteAsync(blocks[0].SyncTaskId);
            // With every task gone the job is absent from the summary dictionary, not present with
            // zero counts.
            Assert.Empty(await upload.GetSyncTaskSummariesForAllOutstandingJobInstancesAsync());
        }
    }
}
