/*
 * Exercises the job-start controller against a fixture-built core and a fake server. Deep links
 * read from QR code text start a synced workflow, scheduled jobs are counted by state, and a
 * re-synced scheduled job gains a task added on the server. Each test signs in first because the
 * fake server answers bearer-protected routes with 401 until a token has been issued. It then
 * syncs, so the local repositories hold what the server offers before the controller is asked
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Scheduler;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.WebApi.Scheduler.DataContracts;
using WorkfloPlus.Tests.Doubles;
using Xunit;

namespace WorkfloPlus.Tests.Core
{
    [Collection("Core")]
    public class JobInstanceStartControllerTests
    {
        [Fact]
        public async Task A_valid_deep_link_starts_its_workflow_and_an_invalid_one_starts_nothing()
        {
            using var core = new CoreFixture();
            await core.SignInAsync();
            var workflow = core.Server.AddWorkflow("Pump check", null);
            // Syncing first puts the workflow just added on the server into local storage, so the
            // links' template id refers to a job the device holds.
            await core.Resolve<ISyncJobService>().Sync(CancellationToken.None);
            var controller = core.Resolve<IJobInstanceStartController>();
            var id = workflow.TemplateId;

            // The workflow path form carries a percent-encoded title, which the assertions below
            // expect to arrive decoded as "Pump 7".
            var titled = await controller.StartJobInstanceFromQrCodeAsync($"workfloplus://workflow/{id}?title=Pump%207");
            // The scheme's different casing and the empty name are both expected to be accepted;
            // the job then takes the workflow's own name, as asserted further down.
            var untitled = await controller.StartJobInstanceFromQrCodeAsync($"WorkfloPlus://start?name=&workflowId={id}");
            // Each of these must yield null: an https link instead of the app scheme, a path id
            // that is not a GUID, a start link using id rather than workflowId, a well-formed GUID
            // matching no synced workflow, and an empty string.
            foreach (var link in new[] { $"https://example.com/workflow/{id}", "workfloplus://workflow/pump-7", $"workfloplus://start?id={Guid.Empty}",
                $"workfloplus://workflow/{Guid.NewGuid()}", "" })
            {
                Assert.Null(await controller.StartJobInstanceFromQrCodeAsync(link));
            }

            // A started instance keeps the template id as its job id and the synced version id,
            // and is created in NotStarted.
            Assert.Equal(("Pump 7", id, workflow.WorkflowVersion.VersionId, JobInstanceStatus.NotStarted),
                (titled.Name, titled.JobId, titled.JobVersionId, titled.Status));
            Assert.Equal("Pump check", untitled.Name);
            var stored = await core.Resolve<IJobInstanceRepository>().GetAllJobInstancesAsync();
            // Only the two accepted links left stored instances, so the rejected ones store
            // nothing; ordering both sides makes the check independent of storage order.
            Assert.Equal(new[] { titled.JobInstanceId, untitled.JobInstanceId }.OrderBy(g => g), stored.Select(j => j.JobInstanceId).OrderBy(g => g));
        }

        [Fact]
        public async Task Only_new_scheduled_jobs_are_counted_as_waiting()
        {
            using var core = new CoreFixture();
            await core.SignInAsync();
            // Local factory for a scheduled job whose id doubles as its name; only the state
            // differs between entries.
            ScheduledJobModel Job(string id, ScheduledJobState state) => new ScheduledJobModel
            {
                JobId = id, Name = id, State = state, Created = DateTime.UtcNow, Updated = DateTime.UtcNow, Tasks = new List<ScheduledTask>()
            };
            // Puts this route before the fake server's default empty list, serving two New jobs,
            // one Active and one abandoned.
            core.Server.On("GET", "/scheduledjobs/v1/my", (r, b) => FakeServer.Json(new[]
            {
                Job("new-1", ScheduledJobState.New), Job("new-2", ScheduledJobState.New), Job("active", ScheduledJobState.Active),
                Job("abandoned", ScheduledJobState.Abandon)
            }));
            Assert.True((await core.Resolve<ISyncScheduledJobsService>().SyncScheduledJobsAsync(CancellationToken.None)).WasSuccessful);

            // Of the four stored jobs only the two in state New are counted.
            Assert.Equal(2, await core.Resolve<IJobInstanceStartController>().GetCountOfScheduledWorkSummaryScheduledJobModels());
        }

        [Fact]
        public async Task A_task_added_on_the_server_to_a_stored_scheduled_job_is_stored_at_the_next_sync()
        {
            using var core = new CoreFixture();
            await core.SignInAsync();
            var updated = DateTime.UtcNow;
            // The route below captures this list, so adding to it later changes what the next sync
            // is served.
            var tasks = new List<ScheduledTask> { new ScheduledTask { TaskId = "task-1", ArtifactId = "pump", State = ScheduledTaskState.Pause, Updated = updated } };
            core.Server.On("GET", "/scheduledjobs/v1/my", (r, b) => FakeServer.Json(new[]
            {
                new ScheduledJobModel { JobId = "site-1", Name = "Site 1", State = ScheduledJobState.Scheduled, Created = updated, Updated = updated, Tasks = tasks }
            }));
            var sync = core.Resolve<ISyncScheduledJobsService>();
            await sync.SyncScheduledJobsAsync(CancellationToken.None);

            // Same job with an unchanged Updated time: the second sync must still pick up the new
            // task even though the job's own timestamp has not moved.
            tasks.Add(new ScheduledTask { TaskId = "task-2", ArtifactId = "valve", State = ScheduledTaskState.Pause, Updated = updated });
            await sync.SyncScheduledJobsAsync(CancellationToken.None);

            var stored = await core.Resolve<IScheduledTaskRepository>().GetAllScheduledTasksForScheduledJobIdAsync("site-1");
            // Exactly two ids means the first task was not stored twice; ordering removes
            // dependence on storage order.
            Assert.Equal(new[] { "task-1", "task-2" }, stored.Select(t => t.TaskId).OrderBy(id => id));
        }
    }
}
