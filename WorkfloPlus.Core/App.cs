/*
 * Sets up the app's dependency injection and start-up state in one static entry point. Initialize
 * reads a JSON app configuration from a stream, registers it along with a shared AutoMapper
 * instance and the data stores, repositories, services, controllers, view models and web API
 * clients on the caller's ContainerBuilder, then builds the container and stores it in the static
 * Container property. After the build it resolves a few controllers ahead of time and initialises
 * the logger with a folder under the platform storage path. Everything else in the app reaches
 * these components through Container, so Initialize must finish before any resolve.
 */
using Autofac;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Configuration.AppConfig;
using Cyriro.Mobile.Application.Support.DataConversion.Json;
using Cyriro.Mobile.Application.Support.DateTimeProvider;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Components.Data.Sqlite.Connection;
using Cyriro.Mobile.Components.Hashing;
using Cyriro.Mobile.Components.Http.Connection;
using Cyriro.Mobile.Components.KeyValueStorage;
using Cyriro.Mobile.Components.NetworkConnectivity;
using Cyriro.Mobile.Components.SecureStorage;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Externals.ProcedureProProxy;
using Cyriro.Mobile.Services.Support.Http.Parser;
using Cyriro.Mobile.Services.Support.Http.Request;
using Cyriro.Mobile.Services.Support.Http.Response;
using AutoMapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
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
using WorkfloPlus.Core.WebApi.Workflows;
using WorkfloPlus.Core.WebApi.WorkflowFiles;
using Cyriro.Mobile.Application.Support.Logging;

namespace WorkfloPlus.Core
{
    /// <summary>
    /// Static holder for the built container; there is one per process, shared by every caller.
    /// </summary>
    public static class App
    {
        /// <summary>
        /// Becomes true as soon as InitializeContainer assigns Container. That happens before the
        /// eager controller resolves and the logger set-up, and the public setter can also make it
        /// true.
        /// </summary>
        public static bool IsInitialized
        {
            get { return Container != null; }
        }

        /// <summary>
        /// Stays null until Initialize has built the container. Resolving through it before then
        /// throws a NullReferenceException.
        /// </summary>
        public static IContainer Container { get; set; }

        /// <summary>
        /// The order of these steps matters. The config has to exist before registration because it
        /// is registered as an instance. Container must be built before anything is resolved. The
        /// logger is set up last, so any code run while the early controllers are constructed runs
        /// before logger.Initialize is called. Build can be called only once on a ContainerBuilder,
        /// so calling Initialize a second time with the same builder fails.
        /// </summary>
        public static void Initialize(ContainerBuilder containerBuilder, Stream appConfigStream)
        {
            var appConfig = LoadAppConfig(appConfigStream);

            InitializeContainer(containerBuilder, appConfig);

            InitializeSingleInstanceControllers();

            InitializeLogger();
        }

        /// <summary>
        /// Each resolve forces the controller to be constructed now and then discards the
        /// reference. IAutoSignoutController is registered SingleInstance below, so the object
        /// created here is the same one every later resolve returns. The other two follow whatever
        /// lifetime the passed-in builder gave them.
        /// </summary>
        private static void InitializeSingleInstanceControllers()
        {
            Container.Resolve<ILogoutController>();
            Container.Resolve<IAutoSignoutController>();
            Container.Resolve<IReauthenticationController>();
        }

        private static void InitializeLogger()
        {
            // The logger is resolved from the container, which is why this can only run after
            // Build.
            var logger = Container.Resolve<ILogger>();
            var storageProvider = Container.Resolve<IStorageProvider<Stream>>();
            // The log folder is the "WorkfloPlusLogs" subfolder joined onto the storage provider's
            // base path. Path.Combine inserts the separator, so a base of "/data/app" gives
            // "/data/app/WorkfloPlusLogs".
            var appPath = Path.Combine(storageProvider.GetPath(true, null), "WorkfloPlusLogs");
            logger.Initialize(LogLevel.ENABLED, appPath);
        }

        /// <summary>
        /// Builds the AutoMapper configuration once per Initialize call. The resulting mapper is
        /// registered as a single shared instance, not one built per consumer.
        /// </summary>
        private static IMapper CreateMapper()
        {
            var config = AutoMapperConfig.CreateConfig();
            return new Mapper(config);
        }

        /// <summary>
        /// Registrations made without SingleInstance use Autofac's default of a new instance per
        /// resolve. Those marked SingleInstance share one instance for the container's lifetime. A
        /// singleton that takes a per-resolve dependency in its constructor keeps that one copy for
        /// as long as the singleton lives.
        /// </summary>
        private static void InitializeContainer(ContainerBuilder containerBuilder, IAppConfig appConfig)
        {
            var mapper = CreateMapper();

            // The parameter is typed IAppConfig, so generic inference registers this instance
            // under IAppConfig rather than under the concrete AppConfig.
            containerBuilder.RegisterInstance(appConfig);

            // RegisterInstance always returns the same object. This mapper, and the configuration
            // behind it, is therefore shared by every consumer.
            containerBuilder.RegisterInstance(mapper).As<IMapper>();
            containerBuilder.RegisterType<AppState>().As<IAppState>().SingleInstance();

            containerBuilder.RegisterType<UnhandledExceptionLogger>().As<IUnhandledExceptionLogger>();

            // All three data stores are singletons, so every repository that depends on them
            // shares the same store objects.
            containerBuilder.RegisterType<SqliteDataStore>().As<IDataStore>().SingleInstance();
            containerBuilder.RegisterType<SqliteDataStoreAsync>().As<IDataStoreAsync>().SingleInstance();
            containerBuilder.RegisterType<CollectionsDataStore>().As<ICollectionsDataStore>().SingleInstance();

            // The fully qualified name fixes which SecureStorageComponent type is registered.
            containerBuilder.RegisterType<Cyriro.Mobile.Components.SecureStorage.SecureStorageComponent>().As<ISecureStorageComponent>();

            // The lambda runs only on the first resolve; after that the single HttpConnection is
            // reused for all requests. The constructor argument is passed through as written.
            containerBuilder.Register(c => new HttpConnection(true)).As<IHttpConnection>().SingleInstance();
            containerBuilder.RegisterType<KeyValueStorage>().As<IKeyValueStorage>();

            containerBuilder.RegisterType<HttpRequestBuilder>().As<IHttpRequestBuilder>();
            containerBuilder.RegisterType<HttpRequestDispatcher>().As<IHttpRequestDispatcher>();
            containerBuilder.RegisterType<HttpParser>().As<IHttpParser>();
            containerBuilder.RegisterType<HttpResponseMessageProcessor>().As<IHttpResponseMessageProcessor>();
            // The same JsonConverter type is used directly in LoadAppConfig, because the container
            // does not exist yet at that point.
            containerBuilder.RegisterType<JsonConverter>().As<Cyriro.Mobile.Application.Support.DataConversion.IDataConverter>();

            containerBuilder.RegisterType<HashProvider>().As<IHashProvider>();
            containerBuilder.RegisterType<NetworkConnectivity>().As<INetworkConnectivity>();

            containerBuilder.RegisterType<DeepLinkParser>().As<IDeepLinkParser>();

            // As a singleton, the messenger and the dictionary passed to its constructor are
            // created once and shared by every component that resolves IEventMessenger.
            containerBuilder.Register(c => new EventMessenger(new Dictionary<Type, IList>())).As<IEventMessenger>().SingleInstance();

            // Most repositories are singletons. ResourceRepository,
            // ResourceUploadSyncTaskRepository and SyncTaskQueryRepository below are not, so each
            // consumer of those gets its own new instance.
            containerBuilder.RegisterType<JobSuggestionRepository>().As<IJobSuggestionRepository>().SingleInstance();
            containerBuilder.RegisterType<JobInstanceRepository>().As<IJobInstanceRepository>().SingleInstance();
            containerBuilder.RegisterType<JobRepository>().As<IJobRepository>().SingleInstance();
            containerBuilder.RegisterType<JobInstanceStepRepository>().As<IJobInstanceStepRepository>().SingleInstance();
            containerBuilder.RegisterType<ChildStepRepository>().As<IChildStepRepository>().SingleInstance();
            containerBuilder.RegisterType<ScheduledJobRepository>().As<IScheduledJobRepository>().SingleInstance();
            containerBuilder.RegisterType<ScheduledTaskRepository>().As<IScheduledTaskRepository>().SingleInstance();
            containerBuilder.RegisterType<SettingsRepository>().As<ISettingsRepository>().SingleInstance();
            containerBuilder.RegisterType<JobInstanceSyncTaskRepository>().As<IJobInstanceSyncTaskRepository>().SingleInstance();
            containerBuilder.RegisterType<WorkflowFileSyncTaskRepository>().As<IWorkflowFileSyncTaskRepository>().SingleInstance();
            containerBuilder.RegisterType<ResourceRepository>().As<IResourceRepository>();
            containerBuilder.RegisterType<ResourceUploadSyncTaskRepository>().As<IResourceUploadSyncTaskRepository>();
            containerBuilder.RegisterType<SyncTaskQueryRepository>().As<ISyncTaskQueryRepository>();
            containerBuilder.RegisterType<DownloadTaskRepository>().As<IDownloadTaskRepository>().SingleInstance();

            containerBuilder.RegisterType<CollectionsRepository>().As<ICollectionsRepository>().SingleInstance();
            // Here the collections repository is shared, while the file and data repositories are
            // created per resolve.
            containerBuilder.RegisterType<CollectionFileRepository>().As<ICollectionFileRepository>();
            containerBuilder.RegisterType<CollectionDataRepository>().As<ICollectionDataRepository>();

            containerBuilder.RegisterType<PostDataSyncTaskRepository>().As<IPostDataSyncTaskRepository>().SingleInstance();

            // Services are mostly per-resolve. The exceptions are SettingsService,
            // ReauthenticationService and SyncCollectionsService, which are registered
            // SingleInstance so their state is shared.
            containerBuilder.RegisterType<LoginService>().As<ILoginService>();
            containerBuilder.RegisterType<SettingsService>().As<ISettingsService>().SingleInstance();
            containerBuilder.RegisterType<JobService>().As<IJobService>();
            containerBuilder.RegisterType<JobInstanceService>().As<IJobInstanceService>();
            containerBuilder.RegisterType<JobInstanceStorageService>().As<IJobInstanceStorageService>();
            containerBuilder.RegisterType<StepService>().As<IStepService>();
            containerBuilder.RegisterType<TeamServerConfigService>().As<ITeamServerConfigService>();
            containerBuilder.RegisterType<SyncJobService>().As<ISyncJobService>();
            containerBuilder.RegisterType<SyncJobInstanceService>().As<ISyncJobInstanceService>();
            containerBuilder.RegisterType<SyncSettingsService>().As<ISyncSettingsService>();
            containerBuilder.RegisterType<SecureStorageService>().As<ISecureStorageService>();
            containerBuilder.RegisterType<RepositoryInitializerService>().As<IRepositoryInitializerService>();
            containerBuilder.RegisterType<ReportService>().As<IReportService>();
            containerBuilder.RegisterType<DataCleanupService>().As<IDataCleanupService>();
            containerBuilder.RegisterType<SyncWorkflowFileService>().As<ISyncWorkflowFileService>();
            containerBuilder.RegisterType<ResourceService>().As<IResourceService>();
            containerBuilder.RegisterType<SyncResourceService>().As<ISyncResourceService>();
            containerBuilder.RegisterType<ApprovalService>().As<IApprovalService>();
            containerBuilder.RegisterType<AutoSignoutService>().As<IAutoSignoutService>();
            containerBuilder.RegisterType<UploadService>().As<IUploadService>();
            containerBuilder.RegisterType<AppSettingsService>().As<IAppSettingsService>();
            containerBuilder.RegisterType<TextToSpeechService>().As<ITextToSpeechService>();
            containerBuilder.RegisterType<ReauthenticationService>().As<IReauthenticationService>().SingleInstance();
            containerBuilder.RegisterType<SyncCollectionsService>().As<ISyncCollectionsService>().SingleInstance();
            containerBuilder.RegisterType<CollectionFileService>().As<ICollectionFileService>();
            containerBuilder.RegisterType<CollectionDataService>().As<ICollectionDataService>();
            containerBuilder.RegisterType<SyncScheduledJobsService>().As<ISyncScheduledJobsService>();
            containerBuilder.RegisterType<ScheduledJobService>().As<IScheduledJobService>();

            containerBuilder.RegisterType<ResourceLocator>().As<IResourceLocator>();

            containerBuilder.RegisterType<SyncJobInstanceUpdater>().As<ISyncJobInstanceUpdater>();
            containerBuilder.RegisterType<SyncJobInstanceStepUpdater>().As<ISyncJobInstanceStepUpdater>();
            containerBuilder.RegisterType<SyncResourceUpdater>().As<ISyncResourceUpdater>();
            containerBuilder.RegisterType<SyncJobUpdater>().As<ISyncJobUpdater>();
            containerBuilder.RegisterType<SyncResourceServiceRetryDelay>().As<ISyncResourceServiceRetryDelay>();
            containerBuilder.RegisterType<FileWrapper>().As<IFile>();

            containerBuilder.RegisterType<ProcedureProService>().As<IProcedureProService>();
            containerBuilder.RegisterType<ProcedureFactory>().As<IProcedureFactory>();

            containerBuilder.RegisterType<StepViewModelFactory>().As<IStepViewModelFactory>();

            containerBuilder.RegisterType<AppCenterAnalytics>().As<IAnalytics>();

            // Controllers are per-resolve except AutoSignoutController. That one is a singleton,
            // so the instance resolved early in InitializeSingleInstanceControllers is the one
            // used everywhere.
            containerBuilder.RegisterType<LoginController>().As<ILoginController>();
            containerBuilder.RegisterType<AppStartController>().As<IAppStartController>();
            containerBuilder.RegisterType<JobController>().As<IJobController>();
            containerBuilder.RegisterType<JobInstanceController>().As<IJobInstanceController>();
            containerBuilder.RegisterType<ScheduledJobController>().As<IScheduledJobController>();
            containerBuilder.RegisterType<WorkSummaryController>().As<IWorkSummaryController>();
            containerBuilder.RegisterType<RequestHelpController>().As<IRequestHelpController>();
            containerBuilder.RegisterType<SyncController>().As<ISyncController>();
            containerBuilder.RegisterType<ResourceController>().As<IResourceController>();
            containerBuilder.RegisterType<UploadController>().As<IUploadController>();
            containerBuilder.RegisterType<ApprovalController>().As<IApprovalController>();
            containerBuilder.RegisterType<AutoSignoutController>().As<IAutoSignoutController>().SingleInstance();
            containerBuilder.RegisterType<AppSettingsController>().As<IAppSettingsController>();
            containerBuilder.RegisterType<JobInstanceStartController>().As<IJobInstanceStartController>();
            containerBuilder.RegisterType<TextToSpeechController>().As<ITextToSpeechController>();
            // The fully qualified names fix which Timer type and which ITimer interface are bound
            // together.
            containerBuilder.RegisterType<Core.Controllers.Support.Timer>().As<Controllers.Support.ITimer>();

            // View models are registered under their own concrete class with no interface. They
            // are resolved by class and are new on each resolve.
            containerBuilder.RegisterType<SplashScreenViewModel>();
            containerBuilder.RegisterType<LoginViewModel>();
            containerBuilder.RegisterType<LandingViewModel>();
            containerBuilder.RegisterType<ScheduleViewModel>();
            containerBuilder.RegisterType<SettingsViewModel>();
            containerBuilder.RegisterType<NewJobViewModel>();
            containerBuilder.RegisterType<JobDetailsViewModel>();
            // When the same type is registered more than once, Autofac uses the last registration
            // when resolving it.
            containerBuilder.RegisterType<NewJobViewModel>();
            containerBuilder.RegisterType<InJobViewModel>();
            containerBuilder.RegisterType<JobCompleteViewModel>();
            containerBuilder.RegisterType<TransferJobViewModel>();
            containerBuilder.RegisterType<AssetListViewModel>();
            containerBuilder.RegisterType<TextDetailViewModel>();
            containerBuilder.RegisterType<SelectionListViewModel>();
            containerBuilder.RegisterType<JobHistoryViewModel>();
            containerBuilder.RegisterType<StepNotesViewModel>();
            containerBuilder.RegisterType<AnnotationViewModel>();
            containerBuilder.RegisterType<MediaListViewModel>();

            containerBuilder.RegisterType<WorkSummarySyncStatusUpdater>().As<IWorkSummarySyncStatusUpdater>();
            containerBuilder.RegisterType<RootDetector>().As<IRootDetector>();

            // Step view models are likewise registered as their concrete classes, with a fresh
            // instance for each resolve.
            containerBuilder.RegisterType<InstructionStepViewModel>();
            containerBuilder.RegisterType<TextInputStepViewModel>();
            containerBuilder.RegisterType<DateTimeInputStepViewModel>();
            containerBuilder.RegisterType<NumericStepViewModel>();
            containerBuilder.RegisterType<NumericQuantityStepViewModel>();
            containerBuilder.RegisterType<DecisionStepViewModel>();
            containerBuilder.RegisterType<BarcodeStepViewModel>();
            containerBuilder.RegisterType<MediaStepViewModel>();
            containerBuilder.RegisterType<FormStepViewModel>();
            containerBuilder.RegisterType<ApprovalStepViewModel>();
            containerBuilder.RegisterType<SelectionStepViewModel>();
            containerBuilder.RegisterType<SignatureStepViewModel>();
            containerBuilder.RegisterType<ChecklistStepViewModel>();
            containerBuilder.RegisterType<DynamicSelectionStepViewModel>();

            // The date-time helpers are per-resolve, so each consumer gets its own provider and
            // formatters.
            containerBuilder.RegisterType<DateTimeProvider>().As<IDateTimeProvider>();
            containerBuilder.RegisterType<DateTimeFormatter>().As<IDateTimeFormatter>();
            containerBuilder.RegisterType<DateTimeRangeFormatter>().As<IDateTimeRangeFormatter>();

            containerBuilder.RegisterType<AssetFileType>().As<IAssetFileType>();

            // The web API clients, model builders and stream processors are all per-resolve.
            containerBuilder.RegisterType<SettingsWebApi>().As<ISettingsWebApi>();
            containerBuilder.RegisterType<WorkflowsApi>().As<IWorkflowsApi>();
            containerBuilder.RegisterType<JobsWebApi>().As<IJobsWebApi>();
            containerBuilder.RegisterType<WorkflowFilesApi>().As<IWorkflowFilesApi>();
            containerBuilder.RegisterType<AuthenticatedApiRequestHandler>().As<IAuthenticatedApiRequestHandler>();
            containerBuilder.RegisterType<Core.WebApi.AccessToken.AccessTokenApi>().As<IAccessTokenApi>();
            // The fully qualified builder names fix which JobInstanceModelBuilder and
            // JobInstanceStepModelBuilder types are registered.
            containerBuilder.RegisterType<Core.WebApi.Jobs.DataContracts.ClientModelBuilders.JobInstanceModelBuilder>().As<IJobInstanceModelBuilder>();
            containerBuilder.RegisterType<Core.WebApi.Jobs.DataContracts.ClientModelBuilders.JobInstanceStepModelBuilder>().As<IJobInstanceStepModelBuilder>();
            containerBuilder.RegisterType<ReportApi>().As<IReportWebApi>();
            containerBuilder.RegisterType<JobModelBuilder>().As<IJobModelBuilder>();
            containerBuilder.RegisterType<JobStatusBuilder>().As<IJobStatusBuilder>();
            containerBuilder.RegisterType<JobMetadataBuilder>().As<IJobMetadataBuilder>();
            containerBuilder.RegisterType<StepModelBuilder>().As<IStepModelBuilder>();
            containerBuilder.RegisterType<SingleStepBuilder>().As<ISingleStepBuilder>();
            containerBuilder.RegisterType<ReportStepBuilder>().As<IReportStepBuilder>();
            containerBuilder.RegisterType<BaseStepBuilder>().As<IBaseStepBuilder>();
            containerBuilder.RegisterType<CoordinatesBuilder>().As<ICoordinatesBuilder>();
            containerBuilder.RegisterType<TimeEventBuilder>().As<ITimeEventBuilder>();
            containerBuilder.RegisterType<HttpResponseStreamMessageProcessor>().As<IHttpResponseStreamMessageProcessor>();
            containerBuilder.RegisterType<WorkflowFileStreamProcessing>().As<IWorkflowFileStreamProcessing>();
            containerBuilder.RegisterType<WorkflowFileMessaging>().As<IWorkflowFileMessaging>();
            containerBuilder.RegisterType<ResourceApi>().As<IResourceApi>();
            containerBuilder.RegisterType<ApprovalWebApi>().As<IApprovalWebApi>();
            containerBuilder.RegisterType<CollectionsApi>().As<ICollectionsApi>();

            containerBuilder.RegisterType<DynamicUrlApi>().As<IDynamicUrlApi>();
            containerBuilder.RegisterType<SchedulerWebApi>().As<ISchedulerWebApi>();

            // Building freezes the registrations. Anything added to the builder after this point
            // is not visible through Container.
            Container = containerBuilder.Build();
        }

        /// <summary>
        /// Reads the whole stream as text and deserialises it as AppConfig. Disposing the
        /// StreamReader also disposes the stream passed in by the caller, so that stream cannot be
        /// read again afterwards.
        /// </summary>
        private static AppConfig LoadAppConfig(Stream appConfigStream)
        {
            // A JsonConverter is created directly here because no container exists yet to resolve
            // one from.
            var jsonConverter = new JsonConverter();
            using (var reader = new StreamReader(appConfigStream))
            {
                var contents = reader.ReadToEnd();
                return jsonConverter.Deserialize<AppConfig>(contents);
            }
        }
    }
}
