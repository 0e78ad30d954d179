/*
 * Adapts an editor input step into a barcode step. Its hint text is read from the wrapped step on
 * every access, and an optional linked step id is parsed from the barcode parameter.
 */
using System;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;
using PpBarcodeParameter = BrineRa.MaintenancePro.ProcedureEditor.Data.BarcodeParameter;

namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Barcode
{
    public class BarcodeInputStep : StepBase, IBarcodeInputStep
    {
        internal readonly InputStep _internalInputStep;
        public Guid LinkedStepId { get; }

        /// <summary>
        /// This reads the wrapped step each time, so later changes to its hint show through.
        /// </summary>
        public string HintText => _internalInputStep.InputTypeHint;

        public BarcodeInputStep(InputStep internalInputStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery) : base(internalInputStep, currentJobModel, collectionDataQuery)
        {
            _internalInputStep = internalInputStep;
            if (!(internalInputStep.Parameter is PpBarcodeParameter barcodeParameter)) return;
            // A non-barcode parameter or an unparseable link leaves LinkedStepId at Guid.Empty.
            if (Guid.TryParse(barcodeParameter.LinkedStep, out var parsedStepId)) LinkedStepId = parsedStepId;
        }
    }
}
