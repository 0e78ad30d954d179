/*
 * Drives each screen's view model through its main job and checks what the screen was told to do.
 * Every test builds its own CoreFixture and may sign in, install a workflow or start jobs through
 * resolved services. It then resolves the view model with a ScreenHost and calls its public
 * methods in the order a screen would. The assertions read what the host recorded (each
 * navigation's screen type and argument, and alert ids as ints), the requests that reached
 * core.Server, and state read back through resolved services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyriro.Mobile.Models.Authentication;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Scheduler;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Core.WebApi.Scheduler.DataContracts;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;
using WorkfloPlus.Tests.Doubles;
using Xunit;

namespace WorkfloPlus.Tests.ViewModels
{
    /// <summary>
    /// Each screen's job through its view model, resolved from the app's container as the screens
    /// resolve it, with a host that records navigations and alerts.
    /// </summary>
    [Collection("Core")]
    public class ScreenViewModelTests
    {
        #region Splash

        [Fact]
        public async Task Splash_sends_a_signed_out_user_to_sign_in()
        {
            // The fixture is disposed when the test ends, so no test sees another's sign-in, jobs
            // or server routes.
            using var core = new CoreFixture();
            var host = new ScreenHost();

            // No sign-in has happened, so a null link must still lead to sign-in.
            await core.Screen<SplashScreenViewModel>(host).SelectInitialScreen(null);

            Assert.Equal(typeof(LoginViewModel), Assert.Single(host.Navigations).Screen);
        }

        [Fact]
        public async Task Splash_sends_a_signed_in_user_to_landing_or_to_the_linked_job_and_alerts_on_a_bad_link()
        {
            using var core = new CoreFixture();
            await core.SignInAsync();
            var host = new ScreenHost();
            var jobId = Guid.NewGuid();

            // One host records all three calls, so its lists add up: the null link opens landing,
            // the Guid link opens job details with the encoded title decoded, and the link whose
            // id is not a Guid gives an alert and no navigation.
            foreach (var link in new[] { null, $"workfloplus://workflow/{jobId}?title=Pump%207", "workfloplus://workflow/pump-7" })
                await core.Screen<SplashScreenViewModel>(host).SelectInitialScreen(link);

            // Only two navigations are expected because the third, malformed link must not
            // navigate.
            Assert.Equal(new[] { typeof(LandingViewModel), typeof(JobDetailsViewModel) }, host.Navigations.Select(n => n.Screen));
            var details = (JobDetailsNavigation)host.Navigations[1].Argument;
            Assert.Equal((jobId, "Pump 7"), (details.JobId, details.Title));
            // Alerts are recorded as ints, so the enum value is cast before it is compared.
            Assert.Equal(new[] { (int)AlertId.INVALID_DEEPLINK }, host.Alerts);
        }

        #endregion

        #region Login

        [Fact]
        public async Task Login_takes_a_team_name_then_credentials_and_opens_landing()
        {
            using var core = new CoreFixture();
            var host = new ScreenHost();
            var login = core.Screen<LoginViewModel>(host);

            // The team name is checked before any credentials. An unknown name fails and leaves
            // the view model ready to take another name.
            Assert.Equal(HandleTeamNameEntryResponse.Failure, await login.HandleTeamNameEntry("nobody"));
            Assert.Equal(HandleTeamNameEntryResponse.Success, await login.HandleTeamNameEntry("acme"));
            Assert.True(login.AllowLocalSignIn);
            Assert.Equal(LoginResponse.InvalidCredentials, await login.HandleSignInWithUsernamePassword("alice", "wrong"));
            // A rejected password must not navigate anywhere, even though the team name was
            // accepted.
            Assert.Empty(host.Navigations);
            Assert.Equal(LoginResponse.Successful, await login.HandleSignInWithUsernamePassword("alice", "alice-pw"));

            // Both failures raise alerts in the order they happened, while the successful steps
            // raise none.
            Assert.Equal(new[] { LoginViewModel.AlertIdInvalidTeamName, LoginViewModel.AlertIdIncorrectCredentials }, host.Alerts);
            Assert.Equal(typeof(LandingViewModel), Assert.Single(host.Navigations).Screen);
            // The sign-in is checked through IAppStartController as well, so it must outlast the
            // view model.
            Assert.True(await core.Resolve<IAppStartController>().IsLoggedIn());
        }

        #endregion

        #region Schedule

        [Fact]
        public async Task Schedule_pull_lists_the_unfinished_jobs_and_the_open_scheduled_jobs()
        {
            using var core = new CoreFixture();
            await core.SignInAsync();
            var workflow = await core.InstallWorkflowAsync("Pump check", "all-steps.kpc");
            var open = await StartAsync(core, "Pump 7", workflow.TemplateId);
            var done = await StartAsync(core, "Pump 8", workflow.TemplateId);
            // Completing one of the two jobs leaves only the other as unfinished work for the
            // schedule.
            await core.Resolve<IJobInstanceService>().CompleteJobInstanceAsync(done.JobInstanceId);
            // Builds a scheduled job whose single task points at the installed workflow template.
            // The state decides whether the job is listed.
            ScheduledJobModel Scheduled(string id, ScheduledJobState state) => new ScheduledJobModel
            {
                JobId = id, Name = id, State = state, Created = DateTime.UtcNow, Updated = DateTime.UtcNow,
                Tasks = new List<ScheduledTask> { new ScheduledTask { TaskId = id + "-task", ArtifactId = workflow.TemplateId.ToString() } }
            };
            // The fake server returns one New job and one ActiveCompletion job; only the New one
            // is expected in the list.
            core.Server.On("GET", "/scheduledjobs/v1/my", (r, b) => FakeServer.Json(new[]
            {
                Scheduled("site-1", ScheduledJobState.New), Scheduled("site-0", ScheduledJobState.ActiveCompletion)
            }));
            var host = new ScreenHost();
            var schedule = core.Screen<ScheduleViewModel>(host);

            // Initialize runs before the refresh, as the screen would do it.
            schedule.Initialize();
            await schedule.RefreshJobInstances(true);
            // Index 0 refers to the filtered list, which holds only site-1.
            await schedule.ScheduledJobSelected(0);

            Assert.Equal(new Guid?[] { open.JobInstanceId }, schedule.WorkSummaries.Select(w => w.JobInstanceId));
            Assert.Equal(new[] { "site-1" }, schedule.ScheduledJobs.Select(j => j.ScheduledJobId));
            var details = (JobDetailsNavigation)Assert.Single(host.Navigations).Argument;
            // The navigation carries the template id as JobId together with the scheduled job's
            // own id.
            Assert.Equal((workflow.TemplateId, "site-1"), (details.JobId, details.ScheduledJobId));
            Assert.Empty(host.Alerts);
        }

        [Fact]
        public async Task Schedule_sync_row_never_reads_data_awaiting_upload_with_a_size_of_nothing()
        {
            // The dashboard reads the flag and then the size from the main thread while the sync
            // status is updated from another, so no moment may hold the flag without a size.
            using var core = new CoreFixture();
            var instance = await core.StartAllStepsJobAsync("Pump 7");
            var controller = core.Resolve<IJobInstanceController>();
            // Initializing and then starting the job is what must leave data awaiting upload,
            // since the first status update is expected to raise the flag.
            await controller.Initialize(instance.JobInstanceId);
            await controller.StartOrResumeJobInstance();
            var schedule = core.Screen<ScheduleViewModel>(new ScreenHost());
            var seen = new List<(bool Awaiting, long Size)>();
            // Each change notification takes the flag and the size at the same moment, so any gap
            // between the two updates would show up as a recorded pair.
            schedule.PropertyChanged += (s, e) => seen.Add((schedule.HasFilesAwaitingSync, schedule.FileSizeRemaining));

            await schedule.UpdateSyncStatusAsync();
            var tasks = core.Resolve<IJobInstanceSyncTaskRepository>();
            // Deleting every sync task leaves nothing to upload, so the second update must clear
            // the flag.
            foreach (var task in await tasks.GetAllJobInstanceSyncTasksAsync())
                await tasks.Delete(task.SyncTaskId);
            await schedule.UpdateSyncStatusAsync();

            Assert.Contains(seen, x => x.Awaiting);
            Assert.False(schedule.HasFilesAwaitingSync);
            Assert.DoesNotContain(seen, x => x.Awaiting && x.Size <= 0);
        }

        #endregion

        #region Job details

        [Fact]
        public async Task Job_details_asks_for_a_name_then_starts_the_job_and_opens_it()
        {
            using var core = new CoreFixture();
            await core.SignInAsync();
            var workflow = await core.InstallWorkflowAsync("Pump check", "all-steps.kpc");
            var host = new ScreenHost();
            var details = core.Screen<JobDetailsViewModel>(host);

            // An empty metadata dictionary is passed so the screen starts with no prefilled
            // values.
            await details.Initialize(new JobDetailsNavigation { JobId = workflow.TemplateId, Metadata = new Dictionary<string, string>() }, false);
            Assert.True(details.ShowStartJobButton);
            // Without a name the call only raises the job name alert and starts nothing; the named
            // call that follows starts the job.
            await details.CreateNewJobInstanceAsync();
            await details.CreateNewJobInstanceAsync("Pump 7");

            Assert.Equal(new[] { (int)AlertType.JobNameAlert }, host.Alerts);
            var (screen, argument) = Assert.Single(host.Navigations);
            // The InJob navigation argument is the new job instance id, so it is used to read the
            // started job back.
            var started = await core.Resolve<IJobInstanceService>().GetJobInstanceByJobInstanceIdAsync((Guid)argument);
            // The job must be started on the installed workflow's version, not just linked to its
            // template.
            Assert.Equal((typeof(InJobViewModel), "Pump 7", workflow.WorkflowVersion.VersionId), (screen, started.Name, started.JobVersionId));
        }

        #endregion

        #region Transfer

        [Fact]
        public async Task Transfer_assigns_the_job_once_confirmed_and_returns_to_the_schedule()
        {
            using var core = new CoreFixture();
            await core.SignInAsync();
            // A random job id is enough here because a transfer does not depend on an installed
            // workflow.
            var job = await StartAsync(core, "Pump 7", Guid.NewGuid());
            var bob = new User { UserId = "bob-id", Username = "bob" };
            var host = new ScreenHost();
            var transfer = core.Screen<TransferJobViewModel>(host);

            transfer.Initialize(job.JobInstanceId, new List<User> { bob });
            // TransferJob only asks for confirmation, and the next assertion checks that no assign
            // request was sent.
            transfer.TransferJob(bob);
            Assert.Equal(new[] { TransferJobViewModel.ConfirmTransferAlertId }, host.Alerts);
            Assert.DoesNotContain(core.Server.Requests, r => r.PathAndQuery.Contains("/assign/"));
            await transfer.ConfirmTransferJobAsync();

            Assert.Contains(core.Server.Requests, r => r.Method == "POST" && r.PathAndQuery == $"/jobs/v1/{job.JobInstanceId}/assign/bob-id");
            Assert.Equal(typeof(ScheduleViewModel), Assert.Single(host.Navigations).Screen);
            // After the transfer the job no longer exists locally, so the lookup returns null.
            Assert.Null(await core.Resolve<IJobInstanceService>().GetJobInstanceByJobInstanceIdAsync(job.JobInstanceId));
        }

        #endregion

        #region History

        [Fact]
        public async Task History_pull_lists_the_finished_jobs_newest_first()
        {
            using var core = new CoreFixture();
            await core.SignInAsync();
            var jobs = core.Resolve<IJobInstanceService>();
            var completed = await StartAsync(core, "Pump 7", Guid.NewGuid());
            var abandoned = await StartAsync(core, "Pump 8", Guid.NewGuid());
            // The third job stays unfinished and must not appear in the history.
            await StartAsync(core, "Pump 9", Guid.NewGuid());
            await jobs.CompleteJobInstanceAsync(completed.JobInstanceId);
            // The clock moves on one minute, so the abandoned job finishes strictly later and must
            // come first.
            core.Clock.Advance(TimeSpan.FromMinutes(1));
            await jobs.AbandonJobInstanceAsync(abandoned.JobInstanceId, "Rain");
            var host = new ScreenHost();
            var history = core.Screen<JobHistoryViewModel>(host);

            await history.Initialize();
            await history.RefreshJobInstances(true);

            Assert.Equal(new Guid?[] { abandoned.JobInstanceId, completed.JobInstanceId }, history.WorkSummaries.Select(w => w.JobInstanceId));
            Assert.Empty(host.Alerts);
        }

        #endregion

        #region Settings

        [Fact]
        public async Task Settings_logout_first_confirms_work_not_yet_uploaded_then_signs_out_to_login()
        {
            using var core = new CoreFixture();
            await core.SignInAsync();
            var job = await StartAsync(core, "Pump 7", Guid.NewGuid());
            // Reporting the new job to the sync service leaves it pending upload, which is what
            // makes logout ask first.
            await core.Resolve<ISyncJobInstanceService>().JobInstanceCreated(job.JobInstanceId);
            var host = new ScreenHost();
            var settings = core.Screen<SettingsViewModel>(host);

            // The first call raises the logout alert and neither navigates nor signs out. The call
            // with false then goes ahead.
            await settings.Logout(true);
            Assert.Equal(new[] { SettingsViewModel.AlertLogout }, host.Alerts);
            Assert.Empty(host.Navigations);
            await settings.Logout(false);

            Assert.Equal(typeof(LoginViewModel), Assert.Single(host.Navigations).Screen);
            // TestLogoutController counts logouts, and a count of 1 shows the confirming call did
            // not log out.
            Assert.Equal(1, core.Resolve<TestLogoutController>().Logouts);
            Assert.False(await core.Resolve<IAppStartController>().IsLoggedIn());
        }

        #endregion

        /// <summary>
        /// Starts a job through the service with a fresh Guid as the third argument and nulls for
        /// the last two. The jobId may be any Guid the caller chooses.
        /// </summary>
        private static Task<JobInstanceModel> StartAsync(CoreFixture core, string name, Guid jobId)
            => core.Resolve<IJobInstanceService>().StartNewJobInstanceAsync(jobId, name, Guid.NewGuid(), null, null);
    }
}
