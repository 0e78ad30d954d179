using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Autofac.Core;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Steps;
using Cyriro.TextRenderer.Models;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Tests.Doubles;
using Xunit;

namespace WorkfloPlus.Tests.Core
{
    /// <summary>
    /// App.Initialize as the phone app's MainApplication runs it (CoreFixture: the platform registrations, here
    /// doubled, first, then the app's own); every registration must then resolve.
    /// </summary>
    [Collection("App.Container")]
    public class AppContainerTests
    {
        [Fact]
        public void Every_registration_resolves_and_every_step_of_a_procedure_gets_its_view_model()
        {
            using var core = new CoreFixture();
            var failures = new List<string>();
            // Step view models take their step from StepViewModelFactory, so they are resolved
            // through it below.
            foreach (var service in core.Container.ComponentRegistry.Registrations.SelectMany(r => r.Services).OfType<TypedService>()
                .Where(s => !typeof(BaseStepViewModel).IsAssignableFrom(s.ServiceType) && s.ServiceType != typeof(ILifetimeScope) && s.ServiceType != typeof(IComponentContext)))
            {
                try
                {
                    Assert.NotNull(core.Container.ResolveService(service));
                }
                catch (Exception ex)
                {
                    failures.Add($"{service.ServiceType}: {ex.GetBaseException().Message}");
                }
            }

            var stepViewModelTypes = new HashSet<Type>();
            var procedure = AllSteps.Load();
            var factory = core.Resolve<IStepViewModelFactory>();
            var jobInstance = new JobInstanceModel { JobInstanceId = Guid.NewGuid(), JobId = Guid.NewGuid(), Name = "Pump check" };
            for (var n = 2; n <= 20; n++)
            {
                // A group that is no report form has no step of its own.
                var step = procedure.SetStep(AllSteps.Id(n), new HandlebarJobModel(), null);
                if (step == null)
                    continue;

                try
                {
                    var stepModel = new JobInstanceStepModel { StepId = step.StepId, Metadata = new Dictionary<string, string>() };
                    stepViewModelTypes.Add(factory.CreateStepViewModel(step, jobInstance, core.Resolve<IJobInstanceController>(),
                        null, stepModel, null, core.Resolve<IAppSettingsController>()).GetType());
                }
                catch (Exception ex)
                {
                    failures.Add($"step {n} ({step.GetType().Name}): {ex.GetBaseException().Message}");
                }
            }

            Assert.Empty(failures);
            Assert.Contains(typeof(ApprovalStepViewModel), stepViewModelTypes);
        }
    }
}
