/*
 * Covers workflow sync and the handling of downloaded workflow files. The first test syncs twice,
 * changing the server's list between runs, and expects local jobs to mirror it by template id: a
 * renamed and re-versioned workflow updates its job, a new one is added, and a removed one is
 * deleted. The second downloads two zips, one with a procedure file and one with only an image.
 * Processing unpacks the good one beside its procedure and deletes its zip, while the bad one is
 * refused and left with neither zip nor unpacked files.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.WebApi.WorkflowFiles;
using WorkfloPlus.Tests.Doubles;
using Xunit;

namespace WorkfloPlus.Tests.Core
{
    [Collection("Core")]
    public class WorkflowSyncTests
    {
        [Fact]
        public async Task Workflows_from_the_server_replace_local_ones_and_those_whose_template_is_gone_are_removed()
        {
            using var core = new CoreFixture();
            await core.SignInAsync();
            var kept = core.Server.AddWorkflow("Pump check", null);
            var dropped = core.Server.AddWorkflow("Valve check", null);
            var sync = core.Resolve<ISyncJobService>();
            await sync.Sync(CancellationToken.None);

            // These edits change the objects the server's route serializes, so the next sync sees
            // them without anything being re-registered.
            core.Server.Workflows.Remove(dropped);
            kept.Name = "Pump check v2";
            kept.WorkflowVersion.VersionId = Guid.NewGuid();
            var added = core.Server.AddWorkflow("Tank check", null);
            Assert.True((await sync.Sync(CancellationToken.None)).WasSuccessful);

            var jobs = (await core.Resolve<IJobRepository>().GetAllJobsAsync()).OrderBy(j => j.Name).ToList();
            Assert.Equal(new[] { "Pump check v2", "Tank check" }, jobs.Select(j => j.Name));
            Assert.Equal(new[] { kept.TemplateId, added.TemplateId }, jobs.Select(j => j.JobId));
            // The active version follows the new version id; jobs[0] is the pump check because the
            // list is sorted by name.
            Assert.Equal(kept.WorkflowVersion.VersionId, jobs[0].ActiveVersionId);
        }

        [Fact]
        public async Task A_downloaded_workflow_zip_is_unpacked_and_its_procedure_file_found_and_one_without_is_refused()
        {
            using var core = new CoreFixture();
            await core.SignInAsync();
            // The good zip holds the real procedure file plus an image; the bad one holds only the
            // image, passed in the procedure-file position.
            var good = core.Server.AddWorkflow("All steps", FakeServer.Procedure("all-steps.kpc"), "welcome.png");
            var bad = core.Server.AddWorkflow("No procedure", "welcome.png");
            var files = core.Resolve<ISyncWorkflowFileService>();
            var api = core.Resolve<IWorkflowFilesApi>();

            foreach (var workflow in new[] { good, bad })
            {
                // Downloading stores the zip locally under its version id, which WorkflowZipExists
                // confirms before any processing.
                Assert.True((await api.DownloadFileAsync(workflow.TemplateId, workflow.WorkflowVersion.VersionId, CancellationToken.None)).Result);
                Assert.True(files.WorkflowZipExists(workflow.WorkflowVersion.VersionId));
            }

            Assert.True(files.ProcessDownloadedFile(good.TemplateId, good.WorkflowVersion.VersionId, CancellationToken.None));
            Assert.False(files.ProcessDownloadedFile(bad.TemplateId, bad.WorkflowVersion.VersionId, CancellationToken.None));

            var procedure = files.GetWorkflowXmlFilePath(good.TemplateId, good.WorkflowVersion.VersionId);
            // The unpacked procedure keeps its own file name and exact contents, and the other zip
            // entries land in the same folder.
            Assert.Equal("all-steps.kpc", Path.GetFileName(procedure));
            Assert.Equal(File.ReadAllText(FakeServer.Procedure("all-steps.kpc")), File.ReadAllText(procedure));
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(procedure), "welcome.png")));
            // A successfully processed zip is removed after unpacking.
            Assert.False(files.WorkflowZipExists(good.WorkflowVersion.VersionId));
            Assert.False(files.WorkflowFileExists(bad.TemplateId, bad.WorkflowVersion.VersionId));
            // A refused zip leaves neither the zip nor an unpacked workflow file behind.
            Assert.False(files.WorkflowZipExists(bad.WorkflowVersion.VersionId));
        }
    }
}
