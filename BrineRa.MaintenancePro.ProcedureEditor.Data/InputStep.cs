/*
 * Data model of an input step: which kind of answer it asks for, whether that answer may be
 * skipped, and the settings object for that kind.
 */
namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    public enum InputType
    {
        Text,
        Number,
        DateTime,
        File,
        Photo,
        Audio,
        Video,
        Barcode,
        Signature,
        Annotation,
        Selection,
        Checklist
    }

    public class InputStep : BaseStep
    {
        public InputType InputType { get; set; }
        public bool IsOptional { get; set; }
        public string InputTypeHint { get; set; }
        public string DynamicUrl { get; set; }
        /// <summary>
        /// The object's class follows InputType: ReadInputStep builds a TextParameter for Text, a
        /// RangeParameter for Number, and a MediaParameter for kinds that have no settings.
        /// </summary>
        public InputParameter Parameter { get; set; }
    }
}
