// Strongly typed access to InJob.resx, embedded as "WorkfloPlus.Core.LocalizationStrings.InJob.resources".
namespace WorkfloPlus.Core.LocalizationStrings.InJob
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class InJob
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal InJob()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("WorkfloPlus.Core.LocalizationStrings.InJob", typeof(InJob).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string AddLoop => ResourceManager.GetString("AddLoop", resourceCulture);
        public static string AddMediaToCapture => ResourceManager.GetString("AddMediaToCapture", resourceCulture);
        public static string AmendmentHint => ResourceManager.GetString("AmendmentHint", resourceCulture);
        public static string Annotate => ResourceManager.GetString("Annotate", resourceCulture);
        public static string AreYouSureDeletePhoto => ResourceManager.GetString("AreYouSureDeletePhoto", resourceCulture);
        public static string AreYouSureDeleteVideo => ResourceManager.GetString("AreYouSureDeleteVideo", resourceCulture);
        public static string AreYouSureStopProcessing => ResourceManager.GetString("AreYouSureStopProcessing", resourceCulture);
        public static string Attachments => ResourceManager.GetString("Attachments", resourceCulture);
        public static string Assets => ResourceManager.GetString("Assets", resourceCulture);
        public static string Audio => ResourceManager.GetString("Audio", resourceCulture);
        public static string BluetoothScannerConnected => ResourceManager.GetString("BluetoothScannerConnected", resourceCulture);
        public static string BluetoothScannerFailed => ResourceManager.GetString("BluetoothScannerFailed", resourceCulture);
        public static string BluetoothScannerReconnecting => ResourceManager.GetString("BluetoothScannerReconnecting", resourceCulture);
        public static string CaptureAudio => ResourceManager.GetString("CaptureAudio", resourceCulture);
        public static string CapturePhoto => ResourceManager.GetString("CapturePhoto", resourceCulture);
        public static string CaptureVideo => ResourceManager.GetString("CaptureVideo", resourceCulture);
        public static string ChecklistComplete => ResourceManager.GetString("ChecklistComplete", resourceCulture);
        public static string ChecklistCompletedItems => ResourceManager.GetString("ChecklistCompletedItems", resourceCulture);
        public static string ChooseExisting => ResourceManager.GetString("ChooseExisting", resourceCulture);
        public static string Complete => ResourceManager.GetString("Complete", resourceCulture);
        public static string DeleteLoop => ResourceManager.GetString("DeleteLoop", resourceCulture);
        public static string DeletePhoto => ResourceManager.GetString("DeletePhoto", resourceCulture);
        public static string DeleteVideo => ResourceManager.GetString("DeleteVideo", resourceCulture);
        public static string ErrorFindingItemMessage => ResourceManager.GetString("ErrorFindingItemMessage", resourceCulture);
        public static string ErrorFindingItemTitle => ResourceManager.GetString("ErrorFindingItemTitle", resourceCulture);
        public static string InvalidUrl => ResourceManager.GetString("InvalidUrl", resourceCulture);
        public static string Loading => ResourceManager.GetString("Loading", resourceCulture);
        public static string Next => ResourceManager.GetString("Next", resourceCulture);
        public static string NextStep => ResourceManager.GetString("NextStep", resourceCulture);
        public static string NoConnection => ResourceManager.GetString("NoConnection", resourceCulture);
        public static string NoneConnection => ResourceManager.GetString("NoneConnection", resourceCulture);
        public static string Notes => ResourceManager.GetString("Notes", resourceCulture);
        public static string NotesHint => ResourceManager.GetString("NotesHint", resourceCulture);
        public static string OtherConnection => ResourceManager.GetString("OtherConnection", resourceCulture);
        public static string Photo => ResourceManager.GetString("Photo", resourceCulture);
        public static string Photos => ResourceManager.GetString("Photos", resourceCulture);
        public static string PlayAudio => ResourceManager.GetString("PlayAudio", resourceCulture);
        public static string Previous => ResourceManager.GetString("Previous", resourceCulture);
        public static string PreviousStep => ResourceManager.GetString("PreviousStep", resourceCulture);
        public static string ProcessingVideo => ResourceManager.GetString("ProcessingVideo", resourceCulture);
        public static string Repeat => ResourceManager.GetString("Repeat", resourceCulture);
        public static string RepeatChecklistMessage => ResourceManager.GetString("RepeatChecklistMessage", resourceCulture);
        public static string RepeatChecklistTitle => ResourceManager.GetString("RepeatChecklistTitle", resourceCulture);
        public static string ResourceUnavailable => ResourceManager.GetString("ResourceUnavailable", resourceCulture);
        public static string SayShowOptions => ResourceManager.GetString("SayShowOptions", resourceCulture);
        public static string ScanBarcode => ResourceManager.GetString("ScanBarcode", resourceCulture);
        public static string SelectMoreOptions => ResourceManager.GetString("SelectMoreOptions", resourceCulture);
        public static string ShowOptions => ResourceManager.GetString("ShowOptions", resourceCulture);
        public static string SkipStep => ResourceManager.GetString("SkipStep", resourceCulture);
        public static string StepNotImplementedText => ResourceManager.GetString("StepNotImplementedText", resourceCulture);
        public static string StepNumber => ResourceManager.GetString("StepNumber", resourceCulture);
        public static string StopProcessing => ResourceManager.GetString("StopProcessing", resourceCulture);
        public static string TakePhoto => ResourceManager.GetString("TakePhoto", resourceCulture);
        public static string TapToCaptureVideo => ResourceManager.GetString("TapToCaptureVideo", resourceCulture);
        public static string TapToTakePhoto => ResourceManager.GetString("TapToTakePhoto", resourceCulture);
        public static string UnableToCompleteJobMessage => ResourceManager.GetString("UnableToCompleteJobMessage", resourceCulture);
        public static string UnableToCompleteJobTitle => ResourceManager.GetString("UnableToCompleteJobTitle", resourceCulture);
        public static string UnableToSaveItemMessage => ResourceManager.GetString("UnableToSaveItemMessage", resourceCulture);
        public static string UnableToSaveItemTitle => ResourceManager.GetString("UnableToSaveItemTitle", resourceCulture);
        public static string Video => ResourceManager.GetString("Video", resourceCulture);
        public static string Videos => ResourceManager.GetString("Videos", resourceCulture);
        public static string ViewFile => ResourceManager.GetString("ViewFile", resourceCulture);
        public static string ViewImage => ResourceManager.GetString("ViewImage", resourceCulture);
        public static string ViewItem => ResourceManager.GetString("ViewItem", resourceCulture);
        public static string ViewPhotos => ResourceManager.GetString("ViewPhotos", resourceCulture);
        public static string ViewVideo => ResourceManager.GetString("ViewVideo", resourceCulture);
        public static string ViewVideos => ResourceManager.GetString("ViewVideos", resourceCulture);
        public static string YesConnection => ResourceManager.GetString("YesConnection", resourceCulture);
    }
}
