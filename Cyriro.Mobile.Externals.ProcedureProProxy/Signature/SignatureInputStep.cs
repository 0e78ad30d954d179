/*
 * Wraps a procedure-editor input step as an ISignatureInputStep with no members of its own;
 * StepBase supplies the id, InputType-based type, optional flag and rendered description.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Signature
{
    using BrineRa.MaintenancePro.ProcedureEditor.Data;
    using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
    using Cyriro.TextRenderer.Data;
    using Cyriro.TextRenderer.Models;

    internal class SignatureInputStep : StepBase, ISignatureInputStep
    {
        internal SignatureInputStep(InputStep internalInputStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery) : base(internalInputStep, currentJobModel, collectionDataQuery)
        {
        }
    }
}
