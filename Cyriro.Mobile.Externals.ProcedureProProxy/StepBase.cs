/*
 * Holds the data that every step wrapper shares and fills it once, in the constructor, from the
 * editor's IProcedureStep. The description is rendered as a Handlebars template against the
 * current job model and collection data. A rendering error does not throw; it puts the error
 * message in front of the raw description. Ids, tags, assets and connection types come from the
 * BaseStep or GroupStep shape, and input steps add their type, optional flag and dynamic URL.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using BrineRa.MaintenancePro.ProcedureEditor.Data;
    using Cyriro.TextRenderer;
    using Cyriro.TextRenderer.Data;
    using Cyriro.TextRenderer.Models;
    using BaseStep = BrineRa.MaintenancePro.ProcedureEditor.Data.BaseStep;

    public abstract class StepBase : IStepBase
    {
        public Guid StepId { get; }

        public string StepType { get; }

        public string Title { get; }

        public string Description { get; }

        public string Tags { get; }
        public string[] Assets { get; }

        public string WarningText { get; }

        public bool IsOptional { get; }

        public IList<string> ConnectionTypeList { get; }

        public string DynamicUrl { get; }

        /// <summary>
        /// Empty by default. Subclasses override it, as NumericInputStep does for quantity
        /// controls.
        /// </summary>
        public virtual string[] GetDefaultValues() => new string[0];

        internal IProcedureStep InternalProcedureStep { get; }

        private readonly string RealwearManufacturer = "realwear";

        protected StepBase(
            IProcedureStep procedureStep,
            HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery)
        {
            InternalProcedureStep = procedureStep;

            var handlebarHelper = new HandlebarHandler();

            this.Title = procedureStep.Title?.Trim();

            try
            {
                this.Description = handlebarHelper.RenderHandlebars(
                    procedureStep.Description?.Trim(), 
                    currentJobModel, 
                    collectionDataQuery);
            }
            catch (Exception ex)
            {
                this.Description = "&#9888;  Issue found: " + ex.Message + "<br/>" + procedureStep.Description?.Trim();
            }

            this.WarningText = procedureStep.Note?.Trim();

            // A step that is neither a BaseStep nor a GroupStep keeps Guid.Empty and null Assets,
            // Tags and ConnectionTypeList. StepID must be a valid Guid string, or Guid.Parse
            // throws FormatException.
            if (procedureStep is BaseStep baseStep)
            {
                this.Assets = baseStep.Assets.ToArray();
                this.StepId = Guid.Parse(baseStep.StepID);
                this.Tags = baseStep.Tag;
                this.ConnectionTypeList = ((IConnectionList)procedureStep).ConnectionList.Select(x => x.ConnectionType).ToList();
            }
            else if (procedureStep is GroupStep groupStep)
            {
                this.StepId = groupStep.ID;
                this.Assets = groupStep.FlattenAssets().ToArray();
            }

            if (procedureStep is InputStep inputStep)
            {
                this.IsOptional = inputStep.IsOptional;
                this.StepType = inputStep.InputType.ToString();
                this.DynamicUrl = inputStep.DynamicUrl;
            }
            else
            {
                // Non-input steps are typed by their runtime class name, so a ConfirmStep gets
                // "ConfirmStep".
                this.StepType = procedureStep.GetType().Name;
            }
        }
    }
}
