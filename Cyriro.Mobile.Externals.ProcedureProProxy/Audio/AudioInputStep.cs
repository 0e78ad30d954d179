/*
 * An audio input step that adds no members of its own. Everything it offers comes from the base
 * class, built from the input step, job model and data query.
 */
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;

namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Audio
{
    internal class AudioInputStep : StepBase, IAudioInputStep
    {
        internal AudioInputStep(InputStep internalInputStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery) : base(internalInputStep, currentJobModel, collectionDataQuery)
        {
        }
    }
}
