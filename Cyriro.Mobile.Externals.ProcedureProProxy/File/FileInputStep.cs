/*
 * Exposes a procedure-editor input step as an IFileInputStep with no extra members, so StepBase
 * alone fills in its title, rendered description, id, type and optional flag.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.File
{
    using BrineRa.MaintenancePro.ProcedureEditor.Data;
    using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
    using Cyriro.TextRenderer.Data;
    using Cyriro.TextRenderer.Models;

    internal class FileInputStep : StepBase, IFileInputStep
    {
        internal FileInputStep(InputStep internalInputStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery) : base(internalInputStep, currentJobModel, collectionDataQuery)
        {
        }
    }
}
