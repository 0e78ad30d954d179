/*
 * Exposes a procedure-editor input step as an IPhotoInputStep. Unlike most step wrappers here it
 * is public with a public constructor, and it adds nothing to StepBase.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Photo
{
    using BrineRa.MaintenancePro.ProcedureEditor.Data;
    using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
    using Cyriro.TextRenderer.Data;
    using Cyriro.TextRenderer.Models;

    public class PhotoInputStep : StepBase, IPhotoInputStep
    {
        public PhotoInputStep(
            InputStep internalInputStep, 
            HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery
            ) : base(internalInputStep, currentJobModel, collectionDataQuery)
        {
        }
    }
}
