/*
 * Declares the contracts for loading a procedure from a stream and walking its steps. A factory
 * builds an IProcedure from the stream. Callers start with GetFirstStep and advance with
 * GetNextStep, optionally naming a connection type; they can also branch to the fail or resolve
 * path, jump to a step with SetStep, and check IsLastStep to stop. The step-returning methods take
 * the current job model and data query, so each step is built against them.
 */
using System;
using System.IO;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;

namespace Cyriro.Mobile.Externals.ProcedureProProxy
{
    public interface IProcedureFactory
    {
        IProcedure CreateProcedure(Stream stream);
    }

    public interface IProcedure
    {
        IStepBase GetFirstStep(HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery);
        IStepBase GetNextStep(IStepBase currentStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery);
        IStepBase GetNextStep(IStepBase currentStep, string connectionType, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery);
        IStepBase GetFailPathStep(IStepBase currentStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery);
        bool IsLastStep(IStepBase currentStep);
        ProcedureValidationResult ValidateStepValues(IStepBase currentStep, string[] values, string[] valueResourceIds);
        IStepBase SetStep(Guid stepId, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery);
        bool ContainsBarcodeSteps();
        IStepBase GetResolvePathStep(IStepBase currentStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery);
    }
}
