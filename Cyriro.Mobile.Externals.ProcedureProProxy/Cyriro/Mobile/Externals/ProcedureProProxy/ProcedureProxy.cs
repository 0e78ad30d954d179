/*
 * Wraps a loaded editor procedure and walks its step graph for the mobile runner, handing out one
 * step proxy at a time. Navigation calls take the caller's current proxy, unwrap its internal step
 * and follow a named connection. They then skip over start, terminate-group and non-report group
 * steps, and map the step they land on to a proxy class by its step type and input type. A null
 * result from navigation means the path has run out. Report groups become form steps whose
 * children are built eagerly by walking the group's own start-to-terminate chain.
 */
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.TextInput;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using BrineRa.MaintenancePro.ProcedureEditor.Data.Validation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Cyriro.Mobile.Externals.ProcedureProProxy
{
    internal class ProcedureProxy : IProcedure
    {
        /// <summary>
        /// Connection type used for the ordinary forward path, both in top-level navigation and
        /// when walking form children.
        /// </summary>
        private const string DefaultConnectionType = "";
        /// <summary>
        /// Connection type followed by GetFailPathStep.
        /// </summary>
        private const string FailPathConnectionType = "No";
        /// <summary>
        /// Connection type followed by GetResolvePathStep.
        /// </summary>
        private const string ResolvePathConnectionType = "Resolve";

        /// <summary>
        /// The wrapped procedure, fixed at construction; all navigation, ID lookups and barcode
        /// scans read from it.
        /// </summary>
        private readonly Procedure _internalProcedure;

        public ProcedureProxy(Procedure procedure)
        {
            _internalProcedure = procedure;
        }

        /// <summary>
        /// The start step itself is never returned, because the default walk always takes at least
        /// one hop before testing renderability; leading structural steps are skipped too. The
        /// result is null if the walk reaches no renderable step.
        /// </summary>
        public IStepBase GetFirstStep(HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery)
        {
            IStepBase firstStep = null;
            IProcedureStep internalFirstStep = _internalProcedure.StartStep;

            internalFirstStep = FollowDefaultConnectionToNextRenderableStep(internalFirstStep);

            if (internalFirstStep != null)
            {
                firstStep = CreateStepProxyForInternalStepType(internalFirstStep, currentJobModel, collectionDataQuery);
            }

            return firstStep;
        }

        public IStepBase GetNextStep(IStepBase currentStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery)
        {
            // The cast requires currentStep to be a StepBase, as every proxy built here is passed
            // its internal step; any other IStepBase throws InvalidCastException.
            IProcedureStep internalCurrentStep = ((StepBase)currentStep).InternalProcedureStep;
            var internalNextStep = FollowDefaultConnectionToNextRenderableStep(internalCurrentStep);

            // At the end of the path internalNextStep is null, and
            // CreateStepProxyForInternalStepType maps null to a null proxy.
            var nextStep = CreateStepProxyForInternalStepType(internalNextStep, currentJobModel, collectionDataQuery);

            return nextStep;
        }

        /// <summary>
        /// Follows exactly one connection of the given type, then continues along default
        /// connections only if it landed on a structural step. For example, No -&gt; non-report
        /// group -&gt; instruction returns the instruction proxy.
        /// </summary>
        public IStepBase GetNextStep(IStepBase currentStep, string connectionType, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery)
        {
            IProcedureStep internalCurrentStep = ((StepBase)currentStep).InternalProcedureStep;
            var internalNextStep = FollowSingleConnection(internalCurrentStep, connectionType);

            // The renderability test comes first because the default walk always moves at least
            // one step, so calling it on a renderable target would skip past that target.
            if (internalNextStep != null && IsRenderableStep(internalNextStep) == false)
            {
                internalNextStep = FollowDefaultConnectionToNextRenderableStep(internalNextStep);
            }

            var nextStep = CreateStepProxyForInternalStepType(internalNextStep, currentJobModel, collectionDataQuery);

            return nextStep;
        }

        public IStepBase GetResolvePathStep(IStepBase currentStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery)
        {
            // Same rules as the connection-typed GetNextStep, using the Resolve connection.
            var resolvePathStep = GetNextStep(currentStep, ResolvePathConnectionType, currentJobModel, collectionDataQuery);

            return resolvePathStep;
        }

        public IStepBase GetFailPathStep(IStepBase currentStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery)
        {
            try
            {
                var failPathStep = GetNextStep(currentStep, FailPathConnectionType, currentJobModel, collectionDataQuery);
                return failPathStep;
            }
            catch // If there is no fail path path then re-path back into the default step
            {
                // Any exception from the No-connection attempt lands here, not only a missing
                // connection, and the result is whatever the default path gives, which may be
                // null.
                var defaultStep = GetNextStep(currentStep, currentJobModel, collectionDataQuery);
                return defaultStep;
            }
        }

        public bool IsLastStep(IStepBase currentStep)
        {
            // Like the navigation methods, this requires a StepBase and then leaves the end test
            // to StepUtilities on the unwrapped step.
            IProcedureStep internalCurrentStep = ((StepBase)currentStep).InternalProcedureStep;

            return StepUtilities.IsEndOfProcedure(internalCurrentStep);
        }

        public ProcedureValidationResult ValidateStepValues(IStepBase currentStep, string[] values, string[] valueResourceIds)
        {
            // Default for non-input steps is success with no errors, so only InputStep values are
            // actually checked.
            var validationResult = new ProcedureValidationResult { Success = true, Errors = null };

            IProcedureStep internalCurrentStep = (currentStep as StepBase).InternalProcedureStep;
            if (internalCurrentStep is InputStep)
            {
                // The current UI culture, values and resource IDs are passed to the validator as
                // given, and its result is then copied into the proxy-side type.
                var results = ValidationUtils.Validate(CultureInfo.CurrentUICulture, (InputStep)internalCurrentStep, values, valueResourceIds);
                validationResult = new ProcedureValidationResult(results);
            }

            return validationResult;
        }

        /// <summary>
        /// Jumps straight to a step by ID without following connections, so the mapping rules still
        /// apply. An ID naming a start, terminate-group or non-report group step returns null
        /// rather than throwing.
        /// </summary>
        public IStepBase SetStep(Guid stepId, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery)
        {
            // SingleOrDefault throws InvalidOperationException if two steps share the ID; no match
            // gives null, handled below.
            var internalStep = _internalProcedure.AllSteps.Where(x => x.ID == stepId).SingleOrDefault();
            if (internalStep == null)
            {
                throw new WorkfloPlusException($"Step was not found: {stepId}");
            }

            return CreateStepProxyForInternalStepType(internalStep, currentJobModel, collectionDataQuery);
        }

        public bool ContainsBarcodeSteps()
        {
            // Scans every step in AllSteps, whichever path it sits on, and stops at the first
            // barcode input.
            return _internalProcedure.AllSteps.Any(step =>
            {
                var inputStep = step as InputStep;
                return inputStep != null && inputStep.InputType == InputType.Barcode;
            });
        }

        /// <summary>
        /// Start steps, terminate-group steps and groups not flagged as reports are structural and
        /// are skipped by navigation. Everything else, including types that later map to
        /// NotImplementedStep, counts as renderable.
        /// </summary>
        private bool IsRenderableStep(IProcedureStep procedureStep)
        {
            var result = true;

            switch (procedureStep)
            {
                case StartStep _:
                case TerminateGroupStep _:
                case GroupStep groupStep when groupStep.IsReport != true:
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// The do-while never returns the given step itself. From A, with A -&gt; start -&gt;
        /// terminate-group -&gt; D, it takes three hops and returns D. A null at any hop stops the
        /// loop and is returned.
        /// </summary>
        private IProcedureStep FollowDefaultConnectionToNextRenderableStep(IProcedureStep procedureStep)
        {
            IProcedureStep currentStep = procedureStep;

            do
            {
                currentStep = StepUtilities.FollowConnection(currentStep, DefaultConnectionType);
            }
            while (currentStep != null && IsRenderableStep(currentStep) == false);

            return currentStep;
        }

        private IProcedureStep FollowSingleConnection(IProcedureStep procedureStep, string connectionType)
        {
            return StepUtilities.FollowConnection(procedureStep, connectionType);
        }

        /// <summary>
        /// Pattern order decides the proxy. InputStep maps by input type, ConfirmStep splits on its
        /// approval flag, and DecisionStep and report groups get their own proxies. Structural
        /// steps and null give null, and any other type becomes NotImplementedStep.
        /// </summary>
        private IStepBase CreateStepProxyForInternalStepType(IProcedureStep procedureStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery)
        {
            IStepBase proxyStep;
            switch (procedureStep)
            {
                case InputStep inputStep:
                    // Input types with no case in CreateInputStepProxyForInternalStepType get
                    // NotImplementedStep instead of null, so they are not mistaken for the end of
                    // the path.
                    proxyStep = CreateInputStepProxyForInternalStepType(inputStep, currentJobModel, collectionDataQuery) ?? new NotImplementedStep(inputStep, currentJobModel, collectionDataQuery);
                    break;
                case ConfirmStep confirmStep when confirmStep.IsApprovalStep == true:
                    proxyStep = new Steps.Approval.ApprovalStep(confirmStep, currentJobModel, collectionDataQuery);
                    break;
                case ConfirmStep confirmStep when confirmStep.IsApprovalStep != true:
                    proxyStep = new Steps.Instruction.InstructionStep(confirmStep, currentJobModel, collectionDataQuery);
                    break;
                case DecisionStep decisionStep:
                    proxyStep = new Steps.Decision.DecisionStep(decisionStep, currentJobModel, collectionDataQuery);
                    break;
                case GroupStep groupStep when groupStep.IsReport == true:
                    // Child proxies are built before the form itself, so a malformed child chain
                    // throws here, when the form step is reached.
                    var childSteps = GetFormChildSteps(groupStep.ChildSteps, currentJobModel, collectionDataQuery);
                    proxyStep = new Steps.FormStep.FormStep(groupStep, childSteps, currentJobModel, collectionDataQuery);
                    break;
                case GroupStep groupStep when groupStep.IsReport != true:
                case StartStep _:
                case TerminateGroupStep _:
                case null: // No steps should be an end condition
                    proxyStep = null;
                    break;
                default:
                    proxyStep = new NotImplementedStep(procedureStep, currentJobModel, collectionDataQuery);
                    break;
            }

            return proxyStep;
        }

        /// <summary>
        /// Walks from the group's single start child along default connections until a
        /// terminate-group step or null, building one proxy per child in chain order.
        /// </summary>
        private IEnumerable<IStepBase> GetFormChildSteps(IEnumerable<IProcedureStep> childSteps, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery)
        {
            var result = new List<IStepBase>();

            // Single throws if the group has no IStartStep child or more than one.
            var startNode = childSteps.Single(x => x is IStartStep);
            var internalFormStep = FollowSingleConnection(startNode, DefaultConnectionType);

            while (internalFormStep != null && !(internalFormStep is TerminateGroupStep))
            {
                // Inside a form, structural steps are an error rather than being skipped as in
                // top-level navigation. A nested non-report group therefore throws, while a nested
                // report group becomes a nested form.
                if (!IsRenderableStep(internalFormStep))
                {
                    throw new WorkfloPlusException("Cannot create non-renderable steps as form children");
                }

                IStepBase formStep = CreateStepProxyForInternalStepType(internalFormStep, currentJobModel, collectionDataQuery);
                if (formStep == null)
                {
                    throw new WorkfloPlusException("Unable to create a renderable step for " + internalFormStep.GetType().Name);
                }
                result.Add(formStep);
                // Only one hop per child is taken here, unlike top-level navigation, since
                // structural children are rejected above rather than skipped.
                internalFormStep = FollowSingleConnection(internalFormStep, DefaultConnectionType);
            }

            return result;
        }

        /// <summary>
        /// Returns null for any InputType without a case below; the caller turns that into
        /// NotImplementedStep.
        /// </summary>
        private IStepBase CreateInputStepProxyForInternalStepType(InputStep internalInputStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery)
        {
            IStepBase proxyInputStep = null;

            switch (internalInputStep.InputType)
            {
                case InputType.Text:
                    proxyInputStep = new TextInputStep(internalInputStep, currentJobModel, collectionDataQuery);
                    break;
                case InputType.Number:
                    proxyInputStep = new Steps.Numeric.NumericInputStep(internalInputStep, currentJobModel, collectionDataQuery);
                    break;
                case InputType.DateTime:
                    proxyInputStep = new Steps.DateTime.DateTimeInputStep(internalInputStep, currentJobModel, collectionDataQuery);
                    break;
                case InputType.File:
                    proxyInputStep = new Steps.File.FileInputStep(internalInputStep, currentJobModel, collectionDataQuery);
                    break;
                case InputType.Photo:
                    proxyInputStep = new Steps.Photo.PhotoInputStep(internalInputStep, currentJobModel, collectionDataQuery);
                    break;
                case InputType.Audio:
                    proxyInputStep = new Steps.Audio.AudioInputStep(internalInputStep, currentJobModel, collectionDataQuery);
                    break;
                case InputType.Video:
                    proxyInputStep = new Steps.Video.VideoInputStep(internalInputStep, currentJobModel, collectionDataQuery);
                    break;
                case InputType.Barcode:
                    proxyInputStep = new Steps.Barcode.BarcodeInputStep(internalInputStep, currentJobModel, collectionDataQuery);
                    break;
                case InputType.Signature:
                    proxyInputStep = new Steps.Signature.SignatureInputStep(internalInputStep, currentJobModel, collectionDataQuery);
                    break;
                case InputType.Annotation:
                    proxyInputStep = new Steps.Annotation.AnnotationInputStep(internalInputStep, currentJobModel, collectionDataQuery);
                    break;
                case InputType.Selection:
                    proxyInputStep = new Steps.Selection.SelectionInputStep(internalInputStep, currentJobModel, collectionDataQuery);
                    break;
                case InputType.Checklist:
                    proxyInputStep = new Steps.Checklist.ChecklistInputStep(internalInputStep, currentJobModel, collectionDataQuery);
                    break;
            }

            return proxyInputStep;
        }
    }

    /// <summary>
    /// Validation result returned by ValidateStepValues, kept separate from the editor's
    /// ValidationResult type. The parameterless constructor serves the non-input default, which
    /// sets Success and Errors through the properties.
    /// </summary>
    public class ProcedureValidationResult
    {
        public ProcedureValidationResult()
        {
        }

        public ProcedureValidationResult(ValidationResult internalResult)
        {
            Success = internalResult.Success;
            Errors = internalResult.Errors;
        }

        public bool Success { get; set; }
        public string[] Errors { get; set; }
    }
}
