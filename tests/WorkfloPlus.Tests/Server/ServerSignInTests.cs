/*
 * Drives the app's core services end to end over real HTTP against a StandInServer that the xUnit
 * class fixture shares across every test in the class. Each test builds its own CoreFixture aimed
 * at the server's base URL, so device state starts empty each time, while server state (refresh
 * tokens on disk, uploaded job instances, device-code sessions) carries over between tests. The
 * tests cover password sign-in with the team settings read, a silent token refresh after the
 * fixture clock is moved, and device-code sign-in approved through the server's web page. They
 * also cover workflow sync and download, upload of a completed job instance that a second device
 * then sees, and refused logins. Being in the "Core" collection keeps these tests from running in
 * parallel with the other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Decision;
using Cyriro.Mobile.Models.Authentication;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Steps;
using Cyriro.Mobile.Services.Support.Http.Request;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Jobs;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders;
using WorkfloPlus.Core.WebApi.Settings.DataContracts;
using WorkfloPlus.Tests.Doubles;
using Xunit;

namespace WorkfloPlus.Tests.Server
{
    /// <summary>The app's Core classes, over its own HttpConnection, against the server stand-in (stubs/Server, data in its Data folder).</summary>
    [Collection("Core")]
    public class ServerSignInTests : IClassFixture<StandInServer>
    {
        /// <summary>
        /// These ids must match the user and workflow records the server holds; the tests compare
        /// them as strings or Guids with what the app stores locally.
        /// </summary>
        private const string AliceId = "10000000-0000-4000-8000-000000000001";
        private const string BobId = "10000000-0000-4000-8000-000000000002";
        private static readonly Guid QuickCheck = Guid.Parse("20000000-0000-4000-8000-000000000002");
        private static readonly Guid QuickCheckLatest = Guid.Parse("21000000-0000-4000-8000-000000000003");
        /// <summary>
        /// Shorthand for a token that is never cancelled, passed to every sync and login call.
        /// </summary>
        private static readonly CancellationToken None = CancellationToken.None;
        private readonly StandInServer _server;

        public ServerSignInTests(StandInServer server)
        {
            _server = server;
        }

        /// <summary>
        /// Each call gives a new fixture, so two calls act as two separate devices signed in to the
        /// same server.
        /// </summary>
        private CoreFixture Device() => new CoreFixture(serverUrl: _server.BaseUrl);

        [Fact]
        public async Task Sign_in_with_a_password_stores_the_token_and_reads_the_team_settings()
        {
            using var core = Device();
            await core.SignInAsync();

            var state = core.Resolve<IAppState>();
            Assert.Equal(AliceId, state.GetUserId());
            // The token in memory and the one in secure storage must agree, which shows that
            // sign-in persisted it and did not only keep it in app state.
            Assert.Equal(state.AccessToken.AccessToken, (await core.Resolve<ISecureStorageService>().LoadAccessToken()).AccessToken);
            Assert.False(string.IsNullOrEmpty(state.AccessToken.RefreshToken));
            // The expected value assumes BaseUrl ends with a slash, so BuildServiceUri must join
            // it and "/jobs/v1/my" without doubling the slash.
            Assert.Equal(new Uri(_server.BaseUrl + "jobs/v1/my"), state.AuthenticationContext.BuildServiceUri("/jobs/v1/my"));
            var settings = core.Resolve<ISettingsService>();
            Assert.True(settings.HasTeamSettings());
            // The four team settings are compared as one tuple, and must equal what the server
            // serves for this user's team.
            Assert.Equal((RequirementLevel.Optional, 60, true, false), (settings.GoBackReason, settings.WorkflowUpdateLapsedTime,
                settings.RequiresAbandonReason, settings.DisableJobRestart));
        }

        [Fact]
        public async Task An_expired_access_token_is_refreshed_before_the_call_and_the_old_refresh_token_is_spent()
        {
            using var core = Device();
            await core.SignInAsync();
            var signedIn = core.Resolve<IAppState>().AccessToken;

            // Moving the fixture clock 61 minutes ahead makes the stored access token count as
            // expired, so the next authenticated call has to refresh it first.
            core.Clock.Advance(TimeSpan.FromMinutes(61));
            // Settings sync is used only as an authenticated call; its success shows the refresh
            // went through before the request.
            Assert.True((await core.Resolve<ISyncSettingsService>().Sync(None)).WasSuccessful);

            var refreshed = await core.Resolve<ISecureStorageService>().LoadAccessToken();
            Assert.NotEqual(signedIn.RefreshToken, refreshed.RefreshToken);
            Assert.Equal(refreshed.RefreshToken, core.Resolve<IAppState>().AccessToken.RefreshToken);
            // The server keeps its live refresh tokens in this JSON file; the old token's absence
            // and the new one's presence show that a used refresh token is spent and replaced.
            var kept = File.ReadAllText(Path.Combine(_server.State.Path, "refresh-tokens.json"));
            Assert.DoesNotContain(signedIn.RefreshToken, kept);
            Assert.Contains(refreshed.RefreshToken, kept);
        }

        [Fact]
        public async Task A_device_code_session_approved_on_another_device_is_polled_to_a_token()
        {
            using var core = Device();
            var login = core.Resolve<ILoginController>();
            var context = await login.CreateAuthenticationContextForRealwear(false, None);
            var session = await login.CreateDeviceCodeSessionForRealwear(context, None);
            // The display URL carries no scheme, only host, the server's port and the /device
            // path.
            Assert.Equal($"127.0.0.1:{_server.Port}/device", session.SignInDisplayUrl);
            Assert.Equal(10, session.ExpiryInMinutes);
            // Before anyone approves the code, polling reports Pending.
            Assert.Equal(DeviceCodeSessionStatusResult.Pending, await login.GetDeviceCodeSessionStatus(context, session.SessionId, None));

            // Bob types the code shown on the headset into the server's /device page.
            using (var browser = new HttpClient())
            using (var page = await browser.PostAsync(_server.BaseUrl + "device", new FormUrlEncodedContent(new Dictionary<string, string>
                   {
                       ["code"] = session.Token.ToLowerInvariant(), ["username"] = "bob", ["password"] = "bob-pw"
                   })))
            {
                Assert.True(page.IsSuccessStatusCode);
            }

            // After approval, polling turns Ready, and exchanging the session signs the device in
            // as the account that approved it, not as anyone chosen on the device.
            Assert.Equal(DeviceCodeSessionStatusResult.Ready, await login.GetDeviceCodeSessionStatus(context, session.SessionId, None));
            Assert.Equal(LoginResponse.Successful, await login.LoginWithDeviceCodeSession(context, session.SessionId, None));
            Assert.Equal(BobId, core.Resolve<IAppState>().GetUserId());
            Assert.Equal(core.Resolve<IAppState>().AccessToken.AccessToken, (await core.Resolve<ISecureStorageService>().LoadAccessToken()).AccessToken);
            // An exchanged session cannot be used again, so its status now reads Expired.
            Assert.Equal(DeviceCodeSessionStatusResult.Expired, await login.GetDeviceCodeSessionStatus(context, session.SessionId, None));
        }

        [Fact]
        public async Task Workflows_are_synced_and_one_is_downloaded_and_unpacked()
        {
            using var core = Device();
            await core.SignInAsync();

            // Job sync fills the local job repository from the server's list.
            Assert.True((await core.Resolve<ISyncJobService>().Sync(None)).WasSuccessful);
            var jobs = (await core.Resolve<IJobRepository>().GetAllJobsAsync()).OrderBy(j => j.Name).ToList();
            // Ordering by name makes the index picks below stable: jobs[1] is "Parts request" and
            // jobs[2] is "Quick check".
            Assert.Equal(new[] { "All steps", "Parts request", "Quick check" }, jobs.Select(j => j.Name));
            // The active version must be the newest one, QuickCheckLatest, not the first version
            // of the workflow.
            Assert.Equal(QuickCheckLatest, jobs[2].ActiveVersionId);

            var parts = jobs[1];
            await core.DownloadWorkflowAsync(parts.JobId, parts.ActiveVersionId);
            var procedure = core.Resolve<ISyncWorkflowFileService>().GetWorkflowXmlFilePath(parts.JobId, parts.ActiveVersionId);
            Assert.Equal("parts-request.kpc", Path.GetFileName(procedure));
            // The unpacked procedure must point its dynamic list at the lists endpoint of the same
            // server the device uses.
            Assert.Contains($"dynamicUrl=\"{_server.BaseUrl}lists/v1/parts\"", File.ReadAllText(procedure));
        }

        [Fact]
        public async Task A_finished_job_instance_is_uploaded_and_then_listed_on_another_device()
        {
            // Declared outside the block so the second device, created after the first is
            // disposed, can look up the same job instance.
            Guid id;
            using (var core = Device())
            {
                await core.SignInAsync();
                Assert.True((await core.Resolve<ISyncJobService>().Sync(None)).WasSuccessful);
                await core.DownloadWorkflowAsync(QuickCheck, QuickCheckLatest);
                id = (await core.Resolve<IJobInstanceService>().StartNewJobInstanceAsync(QuickCheck, "Gauge 3", QuickCheckLatest, null, null)).JobInstanceId;
                var controller = core.Resolve<IJobInstanceController>();
                Assert.True(await controller.Initialize(id));
                Assert.True(await controller.StartOrResumeJobInstance());
                // At most 10 moves, so a step that never advances fails the test instead of
                // looping forever. Decision steps answer "Yes", and every other step moves on with
                // no values.
                for (var i = 0; i < 10 && controller.CurrentStep != null; i++)
                {
                    var step = controller.CurrentStep;
                    BaseStepViewModel screen = step is IDecisionStep decision
                        ? new DecisionStepViewModel(decision, null, controller.CurrentStepModel) { Values = new[] { "Yes" } }
                        : new NotImplementedStepViewModel(step, controller.CurrentStepModel) { Values = new string[0] };
                    await controller.NextStep(screen);
                }

                Assert.True(await controller.CompleteJobInstanceAsync());

                // The upload as the phone app's JobInstanceUploadSyncQueueProcessor makes it.
                var steps = await core.Resolve<IJobInstanceStepRepository>().GetAllJobInstanceStepsAsync(id);
                // The job model is built from steps split by status: the single Current step (null
                // if none), then the Complete and Cancelled steps as arrays.
                var job = core.Resolve<IJobModelBuilder>().BuildJobModel(await core.Resolve<IJobInstanceRepository>().GetJobInstanceByJobInstanceIdAsync(id),
                    steps.FirstOrDefault(s => s.StepStatus == JobInstanceStepStatus.Current),
                    steps.Where(s => s.StepStatus == JobInstanceStepStatus.Complete).ToArray(),
                    steps.Where(s => s.StepStatus == JobInstanceStepStatus.Cancelled).ToArray());
                var uri = core.Resolve<IAppState>().AuthenticationContext.BuildServiceUri(JobsWebApi.ApiEndpointCreateOrUpdateJob);
                var request = core.Resolve<IHttpRequestBuilder>().BuildPostRequestWithJsonSerializedContent(uri.ToString(), job, true);
                using var response = await core.Resolve<IAuthenticatedApiRequestHandler>().ExecuteAuthenticatedApiRequest(request, None);
                // The response body is the assertion message, so a refusal shows the server's own
                // reason.
                Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
            }

            using var other = Device();
            await other.SignInAsync();
            // Syncing job instances on the second device pulls down the record the first device
            // uploaded.
            Assert.True((await other.Resolve<ISyncJobInstanceService>().Sync(None)).WasSuccessful);
            var listed = await other.Resolve<IJobInstanceRepository>().GetJobInstanceByJobInstanceIdAsync(id);
            Assert.Equal(("Gauge 3", JobInstanceStatus.Completed, QuickCheckLatest), (listed.Name, listed.Status, listed.JobVersionId));
            var completed = await other.Resolve<IStepService>().GetCompletedStepsAsync(id);
            // Only the three steps the walk completed are expected, in step-number order.
            Assert.Equal(new[] { "Check the gauge", "Is the gauge in the green?", "Finished" },
                completed.OrderBy(s => s.StepNumber).Select(s => s.StepTitle));
        }

        [Fact]
        public async Task A_wrong_password_and_a_locked_account_are_refused_and_nothing_is_stored()
        {
            using var core = Device();
            var login = core.Resolve<ILoginController>();
            var context = await login.CreateAuthenticationContextForTeam("acme", None);

            // A known username with another account's password must be refused as incorrect
            // credentials.
            Assert.Equal(LoginResponse.IncorrectCredentials, await login.LoginWithUsernamePasswordAsync(context, "alice", "bob-pw", None));
            // This account's password is valid, yet the server holds it as locked, so the lock is
            // reported separately from a password failure.
            Assert.Equal(LoginResponse.AccountLocked, await login.LoginWithUsernamePasswordAsync(context, "dave", "dave-pw", None));
            // Neither refusal may leave a user id in app state or a token in secure storage.
            Assert.Null(core.Resolve<IAppState>().GetUserId());
            Assert.Null(await core.Resolve<ISecureStorageService>().LoadAccessToken());
        }
    }
}
