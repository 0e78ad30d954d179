using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using AutoMapper;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Components.Bluetooth;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Components.Data.Sqlite.Connection;
using Cyriro.Mobile.Components.FileViewer;
using Cyriro.Mobile.Components.Http.Connection;
using Cyriro.Mobile.Components.LocationProvider;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Services.Support.Sync;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Tests.Doubles;
using Xunit;

namespace WorkfloPlus.Tests.ViewModels
{
    [Collection("App.Container")]
    public class InJobViewModelTests : IDisposable
    {
        private readonly TempFolder _folder = new TempFolder();

        private static Guid Id(int n) => Guid.Parse($"00000000-0000-0000-0000-{n:D12}");

        [Fact]
        public async Task A_job_runs_from_its_first_step_over_a_decision_and_a_loop_form_to_completion()
        {
            var container = await StartAsync();
            var jobId = Guid.NewGuid();
            var versionId = Guid.NewGuid();
            var workflowFolder = Directory.CreateDirectory(Path.Combine(_folder.Path, jobId.ToString(), versionId.ToString())).FullName;
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "Procedures", "all-steps.kpc"), Path.Combine(workflowFolder, "all-steps.kpc"));
            var jobInstances = container.Resolve<IJobInstanceService>();
            var jobInstanceId = (await jobInstances.StartNewJobInstanceAsync(jobId, "Pump check", versionId, null, null)).JobInstanceId;
            var host = new Host();
            var viewModel = container.Resolve<InJobViewModel>();
            viewModel.RegisterHostCapability(host);

            Assert.True(await viewModel.Initialize(jobInstanceId));
            Assert.Equal(Id(2), viewModel.CurrentStepViewModel.Id);
            Assert.Equal(new[] { "Wear gloves." }, host.Warnings);
            await viewModel.GoToNextStepAsync();
            viewModel.CurrentStepViewModel.TrimAndSetSingularValue("A");
            await viewModel.GoToNextStepAsync();
            Assert.Equal(new[] { InJobViewModel.InvalidInputAlertId }, host.Alerts);
            Assert.True(viewModel.CurrentStepViewModel.ValidationFailed);
            viewModel.CurrentStepViewModel.TrimAndSetSingularValue("Ann Lee");
            await viewModel.GoToNextStepAsync();
            viewModel.CurrentStepViewModel.TrimAndSetSingularValue("25");
            await viewModel.GoToNextStepAsync();

            // The decision: "No" leads aside; back on it, "Yes" replaces that path.
            viewModel.UpdateNotes("Area cordoned");
            await ((DecisionStepViewModel)viewModel.CurrentStepViewModel).DecisionSelected("No");
            Assert.Equal(Id(32), viewModel.CurrentStepViewModel.Id);
            await viewModel.GoToPreviousStepAsync();
            Assert.Equal("Area cordoned", viewModel.CurrentStepViewModel.Notes);
            await ((DecisionStepViewModel)viewModel.CurrentStepViewModel).DecisionSelected("Yes");
            Assert.Equal(Id(6), viewModel.CurrentStepViewModel.Id);

            var answers = new Dictionary<Guid, string> { [Id(6)] = "2024-05-01", [Id(7)] = "Good", [Id(8)] = "Rust", [Id(10)] = "TAG-1" };
            var resourceSteps = new[] { Id(11), Id(15), Id(16) };
            for (var i = 0; i < 20 && viewModel.CurrentStepViewModel.Id != Id(18); i++)
            {
                var step = viewModel.CurrentStepViewModel;
                if (answers.TryGetValue(step.Id, out var answer))
                    step.TrimAndSetSingularValue(answer);
                if (resourceSteps.Contains(step.Id))
                    step.ValueResourceIds = new[] { Guid.NewGuid().ToString() };
                if (step is ChecklistStepViewModel checklist)
                    await checklist.ChecklistCompleteConfirmAsync();
                else
                    await viewModel.GoToNextStepAsync();
            }

            // The loop form: two readings, back to the first and forward again.
            Assert.True(viewModel.IsLoopStep);
            FillForm(viewModel, "Meter A", "5");
            await viewModel.NextLoopAsync();
            Assert.Equal("Readings - 2/2", ((FormStepViewModel)viewModel.CurrentStepViewModel).TitleText);
            FillForm(viewModel, "Meter B", "7");
            await viewModel.GoToPreviousStepAsync();
            Assert.Equal(new[] { "Meter A" }, ((FormStepViewModel)viewModel.CurrentStepViewModel).ChildStepViewModels.First().Values);
            await viewModel.NextLoopAsync();
            Assert.Equal(new[] { "Meter B" }, ((FormStepViewModel)viewModel.CurrentStepViewModel).ChildStepViewModels.First().Values);
            await viewModel.GoToNextStepAsync();
            Assert.Equal(Id(51), viewModel.CurrentStepViewModel.Id);
            await viewModel.GoToNextStepAsync();
            await viewModel.GoToNextStepAsync();

            Assert.Equal((typeof(JobCompleteViewModel), (object)jobInstanceId), Assert.Single(host.Navigations));
            Assert.Equal(JobInstanceStatus.Completed, (await jobInstances.GetJobInstanceByJobInstanceIdAsync(jobInstanceId)).Status);
            var completed = await container.Resolve<IStepService>().GetCompletedStepsAsync(jobInstanceId);
            var decision = Assert.Single(completed, x => x.StepId == Id(5));
            Assert.Equal(new[] { "Yes" }, decision.Values);
            Assert.Equal("Area cordoned", decision.Notes);
            Assert.DoesNotContain(completed, x => x.StepId == Id(32));
            Assert.Equal(2, completed.Count(x => x.StepId == Id(18)));
            Assert.Single(host.Alerts);
        }

        public void Dispose()
        {
            App.Container?.Dispose();
            _folder.Dispose();
        }

        private static void FillForm(InJobViewModel viewModel, string name, string value)
        {
            var children = ((FormStepViewModel)viewModel.CurrentStepViewModel).ChildStepViewModels.ToList();
            children[0].TrimAndSetSingularValue(name);
            children[1].TrimAndSetSingularValue(value);
        }

        /// <summary>
        /// The Core types as App registers them, with the platform's parts played by doubles.
        /// </summary>
        private async Task<IContainer> StartAsync()
        {
            var logger = new TestLogger();
            var builder = new ContainerBuilder();
            builder.RegisterAssemblyTypes(typeof(InJobViewModel).Assembly)
                .Where(t => !t.Name.StartsWith("Stub") && t.GetConstructors().Length > 0 && !typeof(IStepBase).IsAssignableFrom(t))
                .AsImplementedInterfaces().AsSelf();
            builder.RegisterType<SqliteDataStore>().As<IDataStore>().SingleInstance();
            builder.RegisterType<SqliteDataStoreAsync>().As<IDataStoreAsync>().SingleInstance();
            builder.RegisterType<CollectionsDataStore>().As<ICollectionsDataStore>().SingleInstance();
            builder.RegisterType<AppState>().As<IAppState>().SingleInstance();
            builder.RegisterType<SettingsService>().As<ISettingsService>().SingleInstance();
            builder.Register(c => new EventMessenger(new Dictionary<Type, IList>())).As<IEventMessenger>().SingleInstance();
            builder.Register(c => new HttpConnection(true)).As<IHttpConnection>().SingleInstance();
            builder.RegisterInstance(new Mapper(AutoMapperConfig.CreateConfig())).As<IMapper>();
            builder.RegisterInstance(logger).As<ILogger>();
            builder.RegisterInstance(new TestConnectionFactoryProvider(_folder.Path)).As<IConnectionFactoryProvider>();
            builder.RegisterInstance(new FolderStorage(_folder.Path, logger)).As<IStorageProvider<Stream>>();
            builder.RegisterInstance(new FolderTextStorage(_folder.Path, logger)).As<IStorageProvider<string>>();
            builder.RegisterInstance(Inert.Of<ILocationProvider>());
            builder.RegisterInstance(Inert.Of<IPlatformSyncQueue>());
            builder.RegisterInstance(Inert.Of<IDownloadService>());
            builder.RegisterInstance(Inert.Of<IBluetoothComponent>());
            builder.RegisterInstance(Inert.Of<ILogoutController>());
            builder.RegisterInstance(Inert.Of<IFileViewerComponent>());
            App.Container = builder.Build();
            Assert.True(await App.Container.Resolve<IRepositoryInitializerService>().InitializeRepositoriesAsync());
            return App.Container;
        }

        private class Host : IAlert, INavigator, IStepWarningAlert
        {
            public List<int> Alerts { get; } = new List<int>();
            public List<(Type, object)> Navigations { get; } = new List<(Type, object)>();
            public List<string> Warnings { get; } = new List<string>();

            public void ShowAlert(int id) => Alerts.Add(id);

            public void Navigate<T>(object navigationObject = null) where T : BaseViewModel => Navigations.Add((typeof(T), navigationObject));

            public void ShowStepWarningAlert(string warningText) => Warnings.Add(warningText);
        }

        private class FolderStorage : StreamStorageProvider
        {
            private readonly string _root;

            public FolderStorage(string root, ILogger logger) : base(logger) => _root = root;

            public override string GetPath(bool externalStorage, string filename = null) => filename == null ? _root : Path.Combine(_root, filename);

            protected override bool IsExternalStoragePermissionGranted() => true;
        }

        private class FolderTextStorage : StringStorageProvider
        {
            private readonly string _root;

            public FolderTextStorage(string root, ILogger logger) : base(logger) => _root = root;

            public override string GetPath(bool externalStorage, string filename = null) => filename == null ? _root : Path.Combine(_root, filename);

            protected override bool IsExternalStoragePermissionGranted() => true;
        }

        /// <summary>
        /// A platform part this job does not use: every call does nothing and returns a default.
        /// </summary>
        public class Inert : DispatchProxy
        {
            public static T Of<T>() => Create<T, Inert>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                var type = method.ReturnType;
                if (type == typeof(Task))
                    return Task.CompletedTask;
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                    return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GetGenericArguments()[0])
                        .Invoke(null, new[] { Default(type.GetGenericArguments()[0]) });
                return Default(type);
            }

            private static object Default(Type type) => type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}
