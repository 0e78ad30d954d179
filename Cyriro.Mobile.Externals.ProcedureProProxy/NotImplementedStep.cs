/*
 * Wraps any IProcedureStep, not one editor type, as an INotImplementedStep, exposing only
 * StepBase's common title, rendered description, id and type.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps
{
    using BrineRa.MaintenancePro.ProcedureEditor.Data;
    using Cyriro.TextRenderer.Data;
    using Cyriro.TextRenderer.Models;

    public class NotImplementedStep : StepBase, INotImplementedStep
    {
        public NotImplementedStep(
            IProcedureStep procedureStep, 
            HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery
            ) : base (procedureStep, currentJobModel, collectionDataQuery)
        {
        }
    }
}
