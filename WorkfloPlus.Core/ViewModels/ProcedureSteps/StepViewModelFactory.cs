/*
 * Turns a step definition into its view model by switching on the step's interface and resolving
 * the view model from the application's Autofac container. Only the arguments a view model needs
 * are passed by name; the container supplies the remaining constructor arguments, such as the
 * resource controller and logger that MediaStepViewModel also takes. Form steps recurse: each
 * child step goes through the same switch, then gets its saved values from the parent's child
 * models, and the finished list is handed to the form view model.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Approval;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Barcode;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Checklist;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.DateTime;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Decision;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.FormStep;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Instruction;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Numeric;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Photo;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Selection;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Signature;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.TextInput;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Video;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    /// <summary>
    /// Maps a step definition to its view model through the Autofac container; NamedParameter names
    /// must match the constructor parameter names, which nameof keeps in step with the local names.
    /// </summary>
    public class StepViewModelFactory : IStepViewModelFactory
    {
        /// <summary>
        /// Each view model gets only some of these parameters. nextStepListener goes to decision,
        /// selection and checklist steps; jobInstanceController only to dynamic selection;
        /// appSettingsController only to media steps; linkedBarcodeLoopListener only to form steps;
        /// jobInstanceModel only to approval steps. All of them are still passed down the form
        /// recursion.
        /// </summary>
        public BaseStepViewModel CreateStepViewModel(
            IStepBase step, 
            JobInstanceModel jobInstanceModel,
            IJobInstanceController jobInstanceController,
            INextStepListener nextStepListener, 
            JobInstanceStepModel jobInstanceStepModel,
            ILinkedBarcodeLoopListener linkedBarcodeLoopListener,
            IAppSettingsController appSettingsController )
        {
            // Cases are tried from top to bottom and the first match wins, so a step that
            // implements several of these interfaces gets the view model of the earliest matching
            // case.
            switch (step)
            {
                case IInstructionStep instructionStep:
                    return App.Container.Resolve<InstructionStepViewModel>(
                        new NamedParameter(nameof(instructionStep), instructionStep),
                        new NamedParameter(nameof(jobInstanceStepModel), jobInstanceStepModel));
                case ITextInputStep textInputStep:
                    return App.Container.Resolve<TextInputStepViewModel>(
                        new NamedParameter(nameof(textInputStep), textInputStep),
                        new NamedParameter(nameof(jobInstanceStepModel), jobInstanceStepModel));
                // The guarded case must stay before the plain numeric case, or quantity steps
                // would get the plain view model.
                case INumericInputStep numericInputStep when numericInputStep.HasQuantityControls:
                    return App.Container.Resolve<NumericQuantityStepViewModel>(
                        new NamedParameter(nameof(numericInputStep), numericInputStep),
                        new NamedParameter(nameof(jobInstanceStepModel), jobInstanceStepModel));
                case INumericInputStep numericInputStep:
                    return App.Container.Resolve<NumericStepViewModel>(
                        new NamedParameter(nameof(numericInputStep), numericInputStep),
                        new NamedParameter(nameof(jobInstanceStepModel), jobInstanceStepModel));
                case IDateTimeInputStep dateTimeInputStep:
                    return App.Container.Resolve<DateTimeInputStepViewModel>(
                        new NamedParameter(nameof(dateTimeInputStep), dateTimeInputStep),
                        new NamedParameter(nameof(jobInstanceStepModel), jobInstanceStepModel));
                case IDecisionStep decisionStep:
                    return App.Container.Resolve<DecisionStepViewModel>(
                        new NamedParameter(nameof(decisionStep), decisionStep),
                        new NamedParameter(nameof(nextStepListener), nextStepListener),
                        new NamedParameter(nameof(jobInstanceStepModel), jobInstanceStepModel));
                case IBarcodeInputStep barcodeInputStep:
                    return App.Container.Resolve<BarcodeStepViewModel>(
                        new NamedParameter(nameof(barcodeInputStep), barcodeInputStep),
                        new NamedParameter(nameof(jobInstanceStepModel), jobInstanceStepModel));
                // Photo and video steps share MediaStepViewModel; Autofac picks the constructor
                // whose named parameter is supplied.
                case IPhotoInputStep photoInputStep:
                    // MediaStepViewModel names its step parameters photoInputStep and
                    // videoInputStep, so the pattern variable names here must stay the same as
                    // those constructor parameter names.
                    return App.Container.Resolve<MediaStepViewModel>(
                        new NamedParameter(nameof(photoInputStep), photoInputStep),
                        new NamedParameter(nameof(jobInstanceStepModel), jobInstanceStepModel),
                        new NamedParameter(nameof(appSettingsController), appSettingsController));
                // A step implementing both the photo and the video interface never reaches this
                // case; it is handled as a photo step above.
                case IVideoInputStep videoInputStep:
                    return App.Container.Resolve<MediaStepViewModel>(
                        new NamedParameter(nameof(videoInputStep), videoInputStep),
                        new NamedParameter(nameof(jobInstanceStepModel), jobInstanceStepModel),
                        new NamedParameter(nameof(appSettingsController), appSettingsController));
                // Child view models are built first, recursively, and passed into the form view
                // model.
                case IFormStep formStep:
                    // Nested forms recurse through the same path, so a form inside a form builds
                    // its own children before its parent's view model is resolved.
                    var childViewModels = GetChildStepViewModels(formStep, jobInstanceModel, jobInstanceController, nextStepListener, jobInstanceStepModel, linkedBarcodeLoopListener, appSettingsController);
                    // childViewModels is already a filled List, so the form view model receives
                    // finished child view models rather than a deferred query.
                    return App.Container.Resolve<FormStepViewModel>(
                        new NamedParameter(nameof(formStep), formStep),
                        new NamedParameter(nameof(childViewModels), childViewModels),
                        new NamedParameter(nameof(jobInstanceStepModel), jobInstanceStepModel),
                        new NamedParameter(nameof(linkedBarcodeLoopListener), linkedBarcodeLoopListener));
                case ISignatureInputStep signatureInputStep:
                    return App.Container.Resolve<SignatureStepViewModel>(
                        new NamedParameter(nameof(signatureInputStep), signatureInputStep),
                        new NamedParameter(nameof(jobInstanceStepModel), jobInstanceStepModel));
                // A non-empty DynamicUrl selects the dynamic variant; this case must precede the
                // plain selection case.
                case ISelectionInputStep selectionStep when !string.IsNullOrEmpty(selectionStep.DynamicUrl):
                    // This is the only case that passes jobInstanceController.
                    return App.Container.Resolve<DynamicSelectionStepViewModel>(
                        new NamedParameter(nameof(selectionStep), selectionStep),
                        new NamedParameter(nameof(jobInstanceController), jobInstanceController),
                        new NamedParameter(nameof(jobInstanceStepModel), jobInstanceStepModel));
                // Reached when DynamicUrl is null or empty, for example for a selection step that
                // defines no URL.
                case ISelectionInputStep selectionStep:
                    return App.Container.Resolve<SelectionStepViewModel>(
                        new NamedParameter(nameof(selectionStep), selectionStep),
                        new NamedParameter(nameof(nextStepListener), nextStepListener),
                        new NamedParameter(nameof(jobInstanceStepModel), jobInstanceStepModel));
                case IChecklistInputStep checklistStep:
                    return App.Container.Resolve<ChecklistStepViewModel>(
                        new NamedParameter(nameof(checklistStep), checklistStep),
                        new NamedParameter(nameof(nextStepListener), nextStepListener),
                        new NamedParameter(nameof(jobInstanceStepModel), jobInstanceStepModel));
                case IApprovalStep approvalStep:
                    // Approval is the only step that receives the whole jobInstanceModel rather
                    // than just its step model.
                    return App.Container.Resolve<ApprovalStepViewModel>(
                        new NamedParameter(nameof(approvalStep), approvalStep),
                        new NamedParameter(nameof(jobInstanceStepModel), jobInstanceStepModel),
                        new NamedParameter(nameof(jobInstanceModel), jobInstanceModel));
                // A null step matches no type pattern and also lands here, so it reaches
                // NotImplementedStepViewModel as null.
                default:
                    // Built directly, not resolved, so unknown steps never depend on container
                    // registration.
                    return new NotImplementedStepViewModel(step, jobInstanceStepModel);
            }
        }

        /// <summary>
        /// Children get the parent's JobInstanceStepModel; saved child values are then copied from
        /// the matching child model by StepId. SingleOrDefault throws if two child models share a
        /// StepId, and children with no saved model keep their defaults and are not marked as child
        /// steps.
        /// </summary>
        private IEnumerable<BaseStepViewModel> GetChildStepViewModels(IFormStep step, JobInstanceModel jobInstanceModel, IJobInstanceController jobInstanceController, INextStepListener nextStepListener, JobInstanceStepModel jobInstanceStepModel, ILinkedBarcodeLoopListener linkedBarcodeLoopListener, IAppSettingsController appSettingsController)
        {
            // The returned list keeps the order of step.ChildSteps, with exactly one view model
            // per child step.
            var childStepViewModels = new List<BaseStepViewModel>();

            foreach (var childStep in step.ChildSteps)
            {
                // Each child runs through the full switch, so an unknown child type becomes a
                // NotImplementedStepViewModel instead of stopping the form.
                var childViewModel = CreateStepViewModel(childStep, jobInstanceModel, jobInstanceController,
                    nextStepListener, jobInstanceStepModel, linkedBarcodeLoopListener, appSettingsController);
                // The null-conditional call makes a missing ChildStepModels list behave like no
                // match, so childStepModel is null and the child keeps its defaults.
                var childStepModel = jobInstanceStepModel.ChildStepModels?.SingleOrDefault(x => x.StepId == childStep.StepId);

                if (childStepModel != null)
                {
                    // These values are set before the view model is returned, so a media child
                    // that later calls Initialize builds its MediaItems from the ids copied here.
                    childViewModel.Values = childStepModel.Values;
                    childViewModel.ValueResourceIds = childStepModel.ValueResourceIds;
                    // ChildStepId comes from the saved child model, not from the step definition.
                    childViewModel.ChildStepId = childStepModel.ChildStepId;
                    childViewModel.IsChildStep = true;
                }

                // Added whether or not a saved model matched, so an unsaved child still appears in
                // the form.
                childStepViewModels.Add(childViewModel);
            }

            return childStepViewModels;
        }
    }
}
