using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using AutoMapper;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Configuration.AppConfig;
using Cyriro.Mobile.Application.Support.DataConversion.Json;
using Cyriro.Mobile.Application.Support.DateTimeProvider;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.PathProvider;
using Cyriro.Mobile.Components.Bluetooth;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Components.Data.Sqlite.Connection;
using Cyriro.Mobile.Components.Downloader;
using Cyriro.Mobile.Components.FileViewer;
using Cyriro.Mobile.Components.Hashing;
using Cyriro.Mobile.Components.Http.Connection;
using Cyriro.Mobile.Components.KeyValueStorage;
using Cyriro.Mobile.Components.LocationProvider;
using Cyriro.Mobile.Components.NetworkConnectivity;
using Cyriro.Mobile.Components.SecureStorage;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Components.TextToSpeech;
using Cyriro.Mobile.Externals.ProcedureProProxy;
using Cyriro.Mobile.Models.Authentication;
using Cyriro.Mobile.Services.Support.Http.Parser;
using Cyriro.Mobile.Services.Support.Http.Request;
using Cyriro.Mobile.Services.Support.Http.Response;
using Cyriro.Mobile.Services.Support.Sync;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.Services.Support;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Core.ViewUtilities;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.AccessToken;
using WorkfloPlus.Core.WebApi.Approval;
using WorkfloPlus.Core.WebApi.Collections;
using WorkfloPlus.Core.WebApi.DynamicUrl;
using WorkfloPlus.Core.WebApi.Jobs;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts.ClientModelBuilders;
using WorkfloPlus.Core.WebApi.Report;
using WorkfloPlus.Core.WebApi.Resource;
using WorkfloPlus.Core.WebApi.Scheduler;
using WorkfloPlus.Core.WebApi.Settings;
using WorkfloPlus.Core.WebApi.WorkflowFiles;
using WorkfloPlus.Core.WebApi.Workflows;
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
    /// The app's object graph as App.Initialize registers it, view models included, over
    /// a temp folder: real SQLite, real storage, a fresh device app-data folder, and doubles only
    /// for the platform (HTTP transport = FakeServer, sync queue, paths, clock, location, downloads,
    /// speech, the logout screen move). Configure can replace registrations. Given a server URL, the
    /// app's own HttpConnection talks to that server instead of FakeServer.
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
        public AppConfig AppConfig { get; } = new AppConfig
        {
            DefaultAuthenticationApiBaseUrl = FakeServer.BaseUrl, WorkfloPlusClientId = "workfloplus-app", HttpRequestCancellationTimeoutInSeconds = 30
        };
        public IContainer Container { get; }

        public CoreFixture(Action<ContainerBuilder> configure = null, string serverUrl = null)
        {
            Environment.SetEnvironmentVariable("ANDROID_APP_DATA", Folder.File("app-data"));
            var b = new ContainerBuilder();
            RegisterCore(b);
            var paths = new TestPathProvider(Folder.Path);
            b.RegisterInstance(AppConfig).As<IAppConfig>();
            if (serverUrl == null)
            {
                b.RegisterInstance(new FakeHttpConnection(Server.Handle)).As<IHttpConnection>();
            }
            else
            {
                AppConfig.DefaultAuthenticationApiBaseUrl = serverUrl;
            }

            b.RegisterInstance(SyncQueue).As<IPlatformSyncQueue>();
            b.RegisterInstance(Downloads).As<IDownloaderComponent>().As<IDownloadService>();
            b.RegisterInstance(Clock).As<IDateTimeProvider>();
            b.RegisterInstance(Logger).As<ILogger>();
            b.RegisterInstance(Location).As<ILocationProvider>();
            b.RegisterInstance(paths).As<IPathProvider>();
            b.RegisterInstance(new TestConnectionFactoryProvider(paths.GetPath(true))).As<IConnectionFactoryProvider>();
            b.RegisterType<TestStreamStorageProvider>().As<IStorageProvider<System.IO.Stream>>();
            b.RegisterType<TestStringStorageProvider>().As<IStorageProvider<string>>();
            b.RegisterType<TestBluetooth>().As<IBluetoothComponent>();
            b.RegisterType<RecordingFileViewer>().As<IFileViewerComponent>().SingleInstance();
            b.RegisterType<RecordingSpeech>().As<ITextToSpeechProvider>().SingleInstance();
            b.RegisterType<TestLogoutController>().AsSelf().As<ILogoutController>().SingleInstance();
            configure?.Invoke(b);
            Container = b.Build();
        }

        public T Resolve<T>() => Container.Resolve<T>();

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
            var jobId = workflow.TemplateId;
            var versionId = workflow.WorkflowVersion.VersionId;
            Assert.True((await Resolve<ISyncJobService>().Sync(CancellationToken.None)).WasSuccessful);
            Assert.True((await Resolve<IWorkflowFilesApi>().DownloadFileAsync(jobId, versionId, CancellationToken.None)).Result);
            Assert.True(Resolve<ISyncWorkflowFileService>().ProcessDownloadedFile(jobId, versionId, CancellationToken.None));
            return workflow;
        }

        public void Dispose()
        {
            Container.Dispose();
            Environment.SetEnvironmentVariable("ANDROID_APP_DATA", _previousAppData);
            Folder.Dispose();
        }

        /// <summary>App.InitializeContainer's registrations, in its order.</summary>
        private static void RegisterCore(ContainerBuilder b)
        {
            b.RegisterInstance(new Mapper(AutoMapperConfig.CreateConfig())).As<IMapper>();
            b.RegisterType<AppState>().As<IAppState>().SingleInstance();
            b.RegisterType<UnhandledExceptionLogger>().As<IUnhandledExceptionLogger>();
            b.RegisterType<SqliteDataStore>().As<IDataStore>().SingleInstance();
            b.RegisterType<SqliteDataStoreAsync>().As<IDataStoreAsync>().SingleInstance();
            b.RegisterType<CollectionsDataStore>().As<ICollectionsDataStore>().SingleInstance();
            b.RegisterType<Cyriro.Mobile.Components.SecureStorage.SecureStorageComponent>().As<ISecureStorageComponent>();
            b.Register(c => new HttpConnection(true)).As<IHttpConnection>().SingleInstance();
            b.RegisterType<KeyValueStorage>().As<IKeyValueStorage>();
            b.RegisterType<HttpRequestBuilder>().As<IHttpRequestBuilder>();
            b.RegisterType<HttpRequestDispatcher>().As<IHttpRequestDispatcher>();
            b.RegisterType<HttpParser>().As<IHttpParser>();
            b.RegisterType<HttpResponseMessageProcessor>().As<IHttpResponseMessageProcessor>();
            b.RegisterType<JsonConverter>().As<Cyriro.Mobile.Application.Support.DataConversion.IDataConverter>();
            b.RegisterType<HashProvider>().As<IHashProvider>();
            b.RegisterType<NetworkConnectivity>().As<INetworkConnectivity>();
            b.RegisterType<DeepLinkParser>().As<IDeepLinkParser>();
            b.Register(c => new EventMessenger(new Dictionary<Type, IList>())).As<IEventMessenger>().SingleInstance();
            b.RegisterType<JobSuggestionRepository>().As<IJobSuggestionRepository>().SingleInstance();
            b.RegisterType<JobInstanceRepository>().As<IJobInstanceRepository>().SingleInstance();
            b.RegisterType<JobRepository>().As<IJobRepository>().SingleInstance();
            b.RegisterType<JobInstanceStepRepository>().As<IJobInstanceStepRepository>().SingleInstance();
            b.RegisterType<ChildStepRepository>().As<IChildStepRepository>().SingleInstance();
            b.RegisterType<ScheduledJobRepository>().As<IScheduledJobRepository>().SingleInstance();
            b.RegisterType<ScheduledTaskRepository>().As<IScheduledTaskRepository>().SingleInstance();
            b.RegisterType<SettingsRepository>().As<ISettingsRepository>().SingleInstance();
            b.RegisterType<JobInstanceSyncTaskRepository>().As<IJobInstanceSyncTaskRepository>().SingleInstance();
            b.RegisterType<WorkflowFileSyncTaskRepository>().As<IWorkflowFileSyncTaskRepository>().SingleInstance();
            b.RegisterType<ResourceRepository>().As<IResourceRepository>();
            b.RegisterType<ResourceUploadSyncTaskRepository>().As<IResourceUploadSyncTaskRepository>();
            b.RegisterType<SyncTaskQueryRepository>().As<ISyncTaskQueryRepository>();
            b.RegisterType<DownloadTaskRepository>().As<IDownloadTaskRepository>().SingleInstance();
            b.RegisterType<CollectionsRepository>().As<ICollectionsRepository>().SingleInstance();
            b.RegisterType<CollectionFileRepository>().As<ICollectionFileRepository>();
            b.RegisterType<CollectionDataRepository>().As<ICollectionDataRepository>();
            b.RegisterType<PostDataSyncTaskRepository>().As<IPostDataSyncTaskRepository>().SingleInstance();
            b.RegisterType<LoginService>().As<ILoginService>();
            b.RegisterType<SettingsService>().As<ISettingsService>().SingleInstance();
            b.RegisterType<JobService>().As<IJobService>();
            b.RegisterType<JobInstanceService>().As<IJobInstanceService>();
            b.RegisterType<JobInstanceStorageService>().As<IJobInstanceStorageService>();
            b.RegisterType<StepService>().As<IStepService>();
            b.RegisterType<TeamServerConfigService>().As<ITeamServerConfigService>();
            b.RegisterType<SyncJobService>().As<ISyncJobService>();
            b.RegisterType<SyncJobInstanceService>().As<ISyncJobInstanceService>();
            b.RegisterType<SyncSettingsService>().As<ISyncSettingsService>();
            b.RegisterType<SecureStorageService>().As<ISecureStorageService>();
            b.RegisterType<RepositoryInitializerService>().As<IRepositoryInitializerService>();
            b.RegisterType<ReportService>().As<IReportService>();
            b.RegisterType<DataCleanupService>().As<IDataCleanupService>();
            b.RegisterType<SyncWorkflowFileService>().As<ISyncWorkflowFileService>();
            b.RegisterType<ResourceService>().As<IResourceService>();
            b.RegisterType<SyncResourceService>().As<ISyncResourceService>();
            b.RegisterType<ApprovalService>().As<IApprovalService>();
            b.RegisterType<AutoSignoutService>().As<IAutoSignoutService>();
            b.RegisterType<UploadService>().As<IUploadService>();
            b.RegisterType<AppSettingsService>().As<IAppSettingsService>();
            b.RegisterType<TextToSpeechService>().As<ITextToSpeechService>();
            b.RegisterType<ReauthenticationService>().As<IReauthenticationService>().SingleInstance();
            b.RegisterType<SyncCollectionsService>().As<ISyncCollectionsService>().SingleInstance();
            b.RegisterType<CollectionFileService>().As<ICollectionFileService>();
            b.RegisterType<CollectionDataService>().As<ICollectionDataService>();
            b.RegisterType<SyncScheduledJobsService>().As<ISyncScheduledJobsService>();
            b.RegisterType<ScheduledJobService>().As<IScheduledJobService>();
            b.RegisterType<ResourceLocator>().As<IResourceLocator>();
            b.RegisterType<SyncJobInstanceUpdater>().As<ISyncJobInstanceUpdater>();
            b.RegisterType<SyncJobInstanceStepUpdater>().As<ISyncJobInstanceStepUpdater>();
            b.RegisterType<SyncResourceUpdater>().As<ISyncResourceUpdater>();
            b.RegisterType<SyncJobUpdater>().As<ISyncJobUpdater>();
            b.RegisterType<SyncResourceServiceRetryDelay>().As<ISyncResourceServiceRetryDelay>();
            b.RegisterType<FileWrapper>().As<IFile>();
            b.RegisterType<ProcedureProService>().As<IProcedureProService>();
            b.RegisterType<ProcedureFactory>().As<IProcedureFactory>();
            b.RegisterType<StepViewModelFactory>().As<IStepViewModelFactory>();
            b.RegisterType<AppCenterAnalytics>().As<IAnalytics>();
            b.RegisterType<LoginController>().As<ILoginController>();
            b.RegisterType<AppStartController>().As<IAppStartController>();
            b.RegisterType<JobController>().As<IJobController>();
            b.RegisterType<JobInstanceController>().As<IJobInstanceController>();
            b.RegisterType<ScheduledJobController>().As<IScheduledJobController>();
            b.RegisterType<WorkSummaryController>().As<IWorkSummaryController>();
            b.RegisterType<RequestHelpController>().As<IRequestHelpController>();
            b.RegisterType<SyncController>().As<ISyncController>();
            b.RegisterType<ResourceController>().As<IResourceController>();
            b.RegisterType<UploadController>().As<IUploadController>();
            b.RegisterType<ApprovalController>().As<IApprovalController>();
            b.RegisterType<AutoSignoutController>().As<IAutoSignoutController>().SingleInstance();
            b.RegisterType<AppSettingsController>().As<IAppSettingsController>();
            b.RegisterType<JobInstanceStartController>().As<IJobInstanceStartController>();
            b.RegisterType<TextToSpeechController>().As<ITextToSpeechController>();
            b.RegisterType<WorkfloPlus.Core.Controllers.Support.Timer>().As<WorkfloPlus.Core.Controllers.Support.ITimer>();
            foreach (var viewModel in new[]
            {
                typeof(SplashScreenViewModel), typeof(LoginViewModel), typeof(LandingViewModel), typeof(ScheduleViewModel), typeof(SettingsViewModel),
                typeof(NewJobViewModel), typeof(JobDetailsViewModel), typeof(InJobViewModel), typeof(JobCompleteViewModel), typeof(TransferJobViewModel),
                typeof(AssetListViewModel), typeof(TextDetailViewModel), typeof(SelectionListViewModel), typeof(JobHistoryViewModel),
                typeof(StepNotesViewModel), typeof(AnnotationViewModel), typeof(MediaListViewModel)
            })
            {
                b.RegisterType(viewModel);
            }

            b.RegisterType<WorkSummarySyncStatusUpdater>().As<IWorkSummarySyncStatusUpdater>();
            b.RegisterType<RootDetector>().As<IRootDetector>();
            foreach (var stepViewModel in new[]
            {
                typeof(InstructionStepViewModel), typeof(TextInputStepViewModel), typeof(DateTimeInputStepViewModel), typeof(NumericStepViewModel),
                typeof(NumericQuantityStepViewModel), typeof(DecisionStepViewModel), typeof(BarcodeStepViewModel), typeof(MediaStepViewModel),
                typeof(FormStepViewModel), typeof(ApprovalStepViewModel), typeof(SelectionStepViewModel), typeof(SignatureStepViewModel),
                typeof(ChecklistStepViewModel), typeof(DynamicSelectionStepViewModel)
            })
            {
                b.RegisterType(stepViewModel);
            }

            b.RegisterType<DateTimeProvider>().As<IDateTimeProvider>();
            b.RegisterType<DateTimeFormatter>().As<IDateTimeFormatter>();
            b.RegisterType<DateTimeRangeFormatter>().As<IDateTimeRangeFormatter>();
            b.RegisterType<AssetFileType>().As<IAssetFileType>();
            b.RegisterType<SettingsWebApi>().As<ISettingsWebApi>();
            b.RegisterType<WorkflowsApi>().As<IWorkflowsApi>();
            b.RegisterType<JobsWebApi>().As<IJobsWebApi>();
            b.RegisterType<WorkflowFilesApi>().As<IWorkflowFilesApi>();
            b.RegisterType<AuthenticatedApiRequestHandler>().As<IAuthenticatedApiRequestHandler>();
            b.RegisterType<WorkfloPlus.Core.WebApi.AccessToken.AccessTokenApi>().As<IAccessTokenApi>();
            b.RegisterType<WorkfloPlus.Core.WebApi.Jobs.DataContracts.ClientModelBuilders.JobInstanceModelBuilder>().As<IJobInstanceModelBuilder>();
            b.RegisterType<WorkfloPlus.Core.WebApi.Jobs.DataContracts.ClientModelBuilders.JobInstanceStepModelBuilder>().As<IJobInstanceStepModelBuilder>();
            b.RegisterType<ReportApi>().As<IReportWebApi>();
            b.RegisterType<JobModelBuilder>().As<IJobModelBuilder>();
            b.RegisterType<JobStatusBuilder>().As<IJobStatusBuilder>();
            b.RegisterType<JobMetadataBuilder>().As<IJobMetadataBuilder>();
            b.RegisterType<StepModelBuilder>().As<IStepModelBuilder>();
            b.RegisterType<SingleStepBuilder>().As<ISingleStepBuilder>();
            b.RegisterType<ReportStepBuilder>().As<IReportStepBuilder>();
            b.RegisterType<BaseStepBuilder>().As<IBaseStepBuilder>();
            b.RegisterType<CoordinatesBuilder>().As<ICoordinatesBuilder>();
            b.RegisterType<TimeEventBuilder>().As<ITimeEventBuilder>();
            b.RegisterType<HttpResponseStreamMessageProcessor>().As<IHttpResponseStreamMessageProcessor>();
            b.RegisterType<WorkflowFileStreamProcessing>().As<IWorkflowFileStreamProcessing>();
            b.RegisterType<WorkflowFileMessaging>().As<IWorkflowFileMessaging>();
            b.RegisterType<ResourceApi>().As<IResourceApi>();
            b.RegisterType<ApprovalWebApi>().As<IApprovalWebApi>();
            b.RegisterType<CollectionsApi>().As<ICollectionsApi>();
            b.RegisterType<DynamicUrlApi>().As<IDynamicUrlApi>();
            b.RegisterType<SchedulerWebApi>().As<ISchedulerWebApi>();
        }
    }
}
