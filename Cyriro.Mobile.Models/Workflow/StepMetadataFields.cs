/*
 * Defines four string constants, each a fixed workflow step metadata field name shared wherever
 * that field is read or written.
 */
namespace Cyriro.Mobile.Models.Workflow
{
    public static class StepMetadataFields
    {
        public const string MetadataInternalIndex = "InternalIndex";

        public const string ApprovalApproverName = "ApprovalApproverName";

        public const string ApprovalOverrideText = "ApprovalOverrideText";

        /// <summary>
        /// The value is SelectedFileName with a capital N, so text matching on it must use that
        /// exact casing.
        /// </summary>
        public const string MetadataSelectedFilename = "SelectedFileName";
    }
}
