/*
 * Wraps a procedure-editor input step as an IVideoInputStep; it declares nothing itself, so
 * StepBase provides everything it exposes.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Video
{
    using BrineRa.MaintenancePro.ProcedureEditor.Data;
    using Cyriro.TextRenderer.Data;
    using Cyriro.TextRenderer.Models;

    internal class VideoInputStep : StepBase, IVideoInputStep
    {
        internal VideoInputStep(InputStep internalInputStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery) : base(internalInputStep, currentJobModel, collectionDataQuery)
        {
        }
    }
}
