using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Autofac.Core;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.PathProvider;
using Cyriro.Mobile.Components.Bluetooth;
using Cyriro.Mobile.Components.Data.Sqlite.Connection;
using Cyriro.Mobile.Components.Downloader;
using Cyriro.Mobile.Components.FileViewer;
using Cyriro.Mobile.Components.LocationProvider;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Components.TextToSpeech;
using Cyriro.Mobile.Components.ThumbnailService;
using Cyriro.Mobile.Externals.ProcedureProProxy;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Steps;
using Cyriro.Mobile.Services.Support.Sync;
using Cyriro.TextRenderer.Models;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.ExternalApplication;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Tests.Doubles;
using Xunit;

namespace WorkfloPlus.Tests.Core
{
    /// <summary>
    /// App.Initialize as 038's MainApplication runs it: the platform registrations (here doubled)
    /// first, then the app's own; every registration must then resolve.
    /// </summary>
    [Collection("App.Container")]
    public class AppContainerTests : IDisposable
    {
        private readonly TempFolder _folder = new TempFolder();

        [Fact]
        public void Every_registration_resolves_and_every_step_of_a_procedure_gets_its_view_model()
        {
            var builder = new ContainerBuilder();
            RegisterPlatform(builder, _folder.Path);
            using (var config = File.OpenRead(Path.Combine(RepositoryRoot(), "038_WorkfloPlus", "src", "Assets", "WorkfloPlus.config")))
            {
                App.Initialize(builder, config);
            }

            var failures = new List<string>();
            // Step view models take their step from StepViewModelFactory, so they are resolved
            // through it below.
            foreach (var service in App.Container.ComponentRegistry.Registrations.SelectMany(r => r.Services).OfType<TypedService>()
                .Where(s => !typeof(BaseStepViewModel).IsAssignableFrom(s.ServiceType) && s.ServiceType != typeof(ILifetimeScope) && s.ServiceType != typeof(IComponentContext)))
            {
                try
                {
                    Assert.NotNull(App.Container.ResolveService(service));
                }
                catch (Exception ex)
                {
                    failures.Add($"{service.ServiceType}: {ex.GetBaseException().Message}");
                }
            }

            var stepViewModelTypes = new HashSet<Type>();
            var procedure = LoadProcedure();
            var factory = App.Container.Resolve<IStepViewModelFactory>();
            var jobInstance = new JobInstanceModel { JobInstanceId = Guid.NewGuid(), JobId = Guid.NewGuid(), Name = "Pump check" };
            for (var n = 2; n <= 20; n++)
            {
                // A group that is no report form has no step of its own.
                var step = procedure.SetStep(Guid.Parse($"00000000-0000-0000-0000-{n:D12}"), new HandlebarJobModel(), null);
                if (step == null)
                    continue;

                try
                {
                    var stepModel = new JobInstanceStepModel { StepId = step.StepId, Metadata = new Dictionary<string, string>() };
                    stepViewModelTypes.Add(factory.CreateStepViewModel(step, jobInstance, App.Container.Resolve<IJobInstanceController>(),
                        null, stepModel, null, App.Container.Resolve<IAppSettingsController>()).GetType());
                }
                catch (Exception ex)
                {
                    failures.Add($"step {n} ({step.GetType().Name}): {ex.GetBaseException().Message}");
                }
            }

            Assert.Empty(failures);
            Assert.Contains(typeof(ApprovalStepViewModel), stepViewModelTypes);
        }

        public void Dispose()
        {
            App.Container?.Dispose();
            App.Container = null;
            _folder.Dispose();
        }

        /// <summary>
        /// What MainApplication.Initialize registers before App.Initialize, with doubles for the
        /// Android side (the Droid-only ones no Core class asks for are left out).
        /// </summary>
        internal static void RegisterPlatform(ContainerBuilder builder, string folder)
        {
            builder.Register(c => new TestConnectionFactoryProvider(folder)).As<IConnectionFactoryProvider>();
            builder.Register(c => new ContainerStreamStorageProvider(c.Resolve<ILogger>(), folder)).As<IStorageProvider<Stream>>();
            builder.Register(c => new ContainerStringStorageProvider(c.Resolve<ILogger>(), folder)).As<IStorageProvider<string>>();
            builder.RegisterType<ContainerLogoutController>().As<ILogoutController>().SingleInstance();
            builder.RegisterType<ContainerReauthenticationController>().As<IReauthenticationController>().SingleInstance();
            builder.Register(c => new TestLogger()).As<ILogger>().SingleInstance();
            RegisterDouble<IPathProvider>(builder);
            RegisterDouble<IExternalApplicationComponent>(builder);
            RegisterDouble<IPlatformSyncQueue>(builder);
            RegisterDouble<ILocationProvider>(builder);
            RegisterDouble<IFileViewerComponent>(builder);
            RegisterDouble<IBluetoothComponent>(builder);
            RegisterDouble<IDownloaderComponent>(builder);
            RegisterDouble<IDownloadService>(builder);
            RegisterDouble<IThumbnailService>(builder);
            RegisterDouble<ITextToSpeechProvider>(builder);
        }

        private static void RegisterDouble<T>(ContainerBuilder builder) where T : class
        {
            builder.Register(c => DispatchProxy.Create<T, ContainerDouble>()).As<T>();
        }

        internal static IProcedure LoadProcedure()
        {
            using var stream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Data", "Procedures", "all-steps.kpc"));
            return new ProcedureFactory().CreateProcedure(stream);
        }

        internal static string RepositoryRoot()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "WorkfloPlus.sln")))
                folder = folder.Parent;
            return folder.FullName;
        }
    }

    /// <summary>A platform component that does nothing: every call returns the default (a finished task for async calls).</summary>
    public class ContainerDouble : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var returnType = targetMethod.ReturnType;
            if (returnType == typeof(Task))
                return Task.CompletedTask;
            if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var result = returnType.GenericTypeArguments[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result)
                    .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
            }

            return returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
        }
    }

    public class ContainerStreamStorageProvider : StreamStorageProvider
    {
        private readonly string _folder;

        public ContainerStreamStorageProvider(ILogger logger, string folder) : base(logger) => _folder = folder;

        public override string GetPath(bool externalStorage, string filename = null) => filename == null ? _folder : Path.Combine(_folder, filename);

        protected override bool IsExternalStoragePermissionGranted() => true;
    }

    public class ContainerStringStorageProvider : StringStorageProvider
    {
        private readonly string _folder;

        public ContainerStringStorageProvider(ILogger logger, string folder) : base(logger) => _folder = folder;

        public override string GetPath(bool externalStorage, string filename = null) => filename == null ? _folder : Path.Combine(_folder, filename);

        protected override bool IsExternalStoragePermissionGranted() => true;
    }

    public class ContainerLogoutController : BaseLogoutController
    {
        public ContainerLogoutController(ILoginService loginService, IRepositoryInitializerService repositoryInitializerService)
            : base(loginService, repositoryInitializerService)
        {
        }
    }

    public class ContainerReauthenticationController : BaseReauthenticationController
    {
        public ContainerReauthenticationController(IReauthenticationService reauthenticationService, IEventMessenger eventMessenger,
            ILogger logger, ILoginService loginService, IRepositoryInitializerService repositoryInitializerService)
            : base(reauthenticationService, eventMessenger, logger, loginService, repositoryInitializerService)
        {
        }

        public override void Reauthenticate()
        {
        }
    }
}
