using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cyriro.Mobile.Application.Support.DateTimeProvider;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.PathProvider;
using Cyriro.Mobile.Components.Bluetooth;
using Cyriro.Mobile.Components.Data.Sqlite.Connection;
using Cyriro.Mobile.Components.Downloader;
using Cyriro.Mobile.Components.FileViewer;
using Cyriro.Mobile.Components.Http.Connection;
using Cyriro.Mobile.Components.LocationProvider;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Components.TextToSpeech;
using Cyriro.Mobile.Components.ThumbnailService;
using Cyriro.Mobile.Models.Authentication;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Services.Support.Sync;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.ExternalApplication;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.WebApi.WorkflowFiles;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;
using Xunit;

namespace WorkfloPlus.Tests.Doubles
{
    /// <summary>
    /// Tests of this collection share the one device (its preferences and secure storage), so they
    /// run one at a time.
    /// </summary>
    [CollectionDefinition("Core", DisableParallelization = true)]
    public class CoreCollection
    {
    }

    /// <summary>
    /// The app's object graph as the phone app's MainApplication builds it: the platform's registrations (here
    /// doubles: sync queue, paths, storage, location, downloads, speech, the logout and sign-in-again
    /// screens), then App.Initialize over a temp folder with real SQLite and a fresh device app-data
    /// folder. App registers its own clock and HTTP transport and builds the container at once, so
    /// those are doubled by decorators (TestClock; FakeServer unless a server URL is given, then the
    /// app's own HttpConnection talks to that server); configure can replace App's registrations the
    /// same way. Like the app's, the container is App.Container until Dispose.
    /// </summary>
    public sealed class CoreFixture : IDisposable
    {
        private readonly string _previousAppData = Environment.GetEnvironmentVariable("ANDROID_APP_DATA");

        public TempFolder Folder { get; } = new TempFolder();
        public FakeServer Server { get; } = new FakeServer();
        public RecordingSyncQueue SyncQueue { get; } = new RecordingSyncQueue();
        public RecordingDownloads Downloads { get; } = new RecordingDownloads();
        public TestClock Clock { get; } = new TestClock();
        public TestLogger Logger { get; } = new TestLogger();
        public TestLocationProvider Location { get; } = new TestLocationProvider();
        public IContainer Container { get; }

        public CoreFixture(Action<ContainerBuilder> configure = null, string serverUrl = null)
        {
            Environment.SetEnvironmentVariable("ANDROID_APP_DATA", Folder.File("app-data"));
            var b = new ContainerBuilder();
            var paths = new TestPathProvider(Folder.Path);
            b.RegisterInstance(SyncQueue).As<IPlatformSyncQueue>();
            b.RegisterInstance(Downloads).As<IDownloaderComponent>().As<IDownloadService>();
            b.RegisterInstance(Logger).As<ILogger>();
            b.RegisterInstance(Location).As<ILocationProvider>();
            b.RegisterInstance(paths).As<IPathProvider>();
            b.RegisterInstance(new TestConnectionFactoryProvider(paths.GetPath(true))).As<IConnectionFactoryProvider>();
            b.RegisterType<TestStreamStorageProvider>().As<IStorageProvider<Stream>>();
            b.RegisterType<TestStringStorageProvider>().As<IStorageProvider<string>>();
            b.RegisterType<TestBluetooth>().As<IBluetoothComponent>();
            b.RegisterType<RecordingFileViewer>().As<IFileViewerComponent>().SingleInstance();
            b.RegisterType<RecordingSpeech>().As<ITextToSpeechProvider>().SingleInstance();
            b.RegisterType<TestLogoutController>().AsSelf().As<ILogoutController>().SingleInstance();
            b.RegisterType<TestReauthenticationController>().As<IReauthenticationController>().SingleInstance();
            b.RegisterInstance(Inert.Of<IExternalApplicationComponent>());
            b.RegisterInstance(Inert.Of<IThumbnailService>());
            b.RegisterDecorator<IDateTimeProvider>((c, p, appClock) => Clock);
            if (serverUrl == null)
            {
                var connection = new FakeHttpConnection(Server.Handle);
                b.RegisterDecorator<IHttpConnection>((c, p, appConnection) => connection);
            }

            configure?.Invoke(b);
            var config = $"{{ \"DefaultAuthenticationApiBaseUrl\": \"{serverUrl ?? FakeServer.BaseUrl}\", \"WorkfloPlusClientId\": \"workfloplus-app\", \"HttpRequestCancellationTimeoutInSeconds\": 30 }}";
            App.Initialize(b, new MemoryStream(Encoding.UTF8.GetBytes(config)));
            Container = App.Container;
        }

        public T Resolve<T>() => Container.Resolve<T>();

        /// <summary>The view model as its screen resolves it, with the host as the screen.</summary>
        public T Screen<T>(ScreenHost host) where T : BaseViewModel
        {
            var viewModel = Resolve<T>();
            viewModel.RegisterHostCapability(host);
            return viewModel;
        }

        /// <summary>Signs alice in as the login screen does: team, password, then the post-login preparation.</summary>
        public async Task SignInAsync()
        {
            var login = Resolve<ILoginController>();
            var context = await login.CreateAuthenticationContextForTeam("acme", CancellationToken.None);
            var response = await login.LoginWithUsernamePasswordAsync(context, "alice", "alice-pw", CancellationToken.None);
            Assert.Equal(LoginResponse.Successful, response);
            Assert.True(await login.HandleSuccessfullLogin(false, CancellationToken.None));
        }

        /// <summary>Offers a workflow with this procedure file, syncs the workflows, downloads and unpacks its zip.</summary>
        public async Task<MyWorkflow> InstallWorkflowAsync(string name, string procedureFile)
        {
            var workflow = Server.AddWorkflow(name, FakeServer.Procedure(procedureFile));
            Assert.True((await Resolve<ISyncJobService>().Sync(CancellationToken.None)).WasSuccessful);
            await DownloadWorkflowAsync(workflow.TemplateId, workflow.WorkflowVersion.VersionId);
            return workflow;
        }

        /// <summary>Downloads a synced workflow's zip and unpacks it.</summary>
        public async Task DownloadWorkflowAsync(Guid jobId, Guid versionId)
        {
            Assert.True((await Resolve<IWorkflowFilesApi>().DownloadFileAsync(jobId, versionId, CancellationToken.None)).Result);
            Assert.True(Resolve<ISyncWorkflowFileService>().ProcessDownloadedFile(jobId, versionId, CancellationToken.None));
        }

        /// <summary>Signs in, installs all-steps.kpc as workflow "All steps" and starts a job of it under this name.</summary>
        public async Task<JobInstanceModel> StartAllStepsJobAsync(string name)
        {
            await SignInAsync();
            var workflow = await InstallWorkflowAsync("All steps", "all-steps.kpc");
            return await Resolve<IJobInstanceService>().StartNewJobInstanceAsync(workflow.TemplateId, name, workflow.WorkflowVersion.VersionId, null, null);
        }

        public void Dispose()
        {
            Container.Dispose();
            App.Container = null;
            Environment.SetEnvironmentVariable("ANDROID_APP_DATA", _previousAppData);
            Folder.Dispose();
        }
    }
}
