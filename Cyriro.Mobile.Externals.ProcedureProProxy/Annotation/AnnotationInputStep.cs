/*
 * Wraps an editor input step as an annotation step. When the step's parameter is an annotation
 * parameter, it exposes that parameter's asset name as the asset to annotate.
 */
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;
using PpAnnotationParameter = BrineRa.MaintenancePro.ProcedureEditor.Data.AnnotationParameter;

namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Annotation
{
    public class AnnotationInputStep : StepBase, IAnnotationInputStep
    {
        public string AssetToAnnotate { get; }

        public AnnotationInputStep(InputStep internalInputStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery) : base(internalInputStep, currentJobModel, collectionDataQuery)
        {
            // Any other parameter type still builds the step, but AssetToAnnotate then stays null.
            if (!(internalInputStep.Parameter is PpAnnotationParameter annotationParameter)) return;

            AssetToAnnotate = annotationParameter.AssetName;
        }
    }
}
