// Strongly typed access to Generic.resx, embedded as "WorkfloPlus.Core.LocalizationStrings.Generic.resources".
namespace WorkfloPlus.Core.LocalizationStrings.Generic
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class GenericStrings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal GenericStrings()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("WorkfloPlus.Core.LocalizationStrings.Generic", typeof(GenericStrings).Assembly);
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

        public static string AutoSignoutWarningText => ResourceManager.GetString("AutoSignoutWarningText", resourceCulture);
        public static string CameraAndExternalStoragePermissionsDeniedAlertText => ResourceManager.GetString("CameraAndExternalStoragePermissionsDeniedAlertText", resourceCulture);
        public static string Cancel => ResourceManager.GetString("Cancel", resourceCulture);
        public static string CheckConnection => ResourceManager.GetString("CheckConnection", resourceCulture);
        public static string Confirm => ResourceManager.GetString("Confirm", resourceCulture);
        public static string DataPending => ResourceManager.GetString("DataPending", resourceCulture);
        public static string DataRemaining => ResourceManager.GetString("DataRemaining", resourceCulture);
        public static string DataSyncInProgress => ResourceManager.GetString("DataSyncInProgress", resourceCulture);
        public static string Dictation => ResourceManager.GetString("Dictation", resourceCulture);
        public static string DownloadFailedAlertText => ResourceManager.GetString("DownloadFailedAlertText", resourceCulture);
        public static string DownloadFailedAlertTitle => ResourceManager.GetString("DownloadFailedAlertTitle", resourceCulture);
        public static string DownloadReportStillSyncingJobDescription => ResourceManager.GetString("DownloadReportStillSyncingJobDescription", resourceCulture);
        public static string DownloadReportStillSyncingJobTitle => ResourceManager.GetString("DownloadReportStillSyncingJobTitle", resourceCulture);
        public static string EnterAtLeastFourCharacters => ResourceManager.GetString("EnterAtLeastFourCharacters", resourceCulture);
        public static string Error => ResourceManager.GetString("Error", resourceCulture);
        public static string FullDescriptionButtonLabel => ResourceManager.GetString("FullDescriptionButtonLabel", resourceCulture);
        public static string InvalidBarcodeScanned => ResourceManager.GetString("InvalidBarcodeScanned", resourceCulture);
        public static string InvalidDeepLink => ResourceManager.GetString("InvalidDeepLink", resourceCulture);
        public static string InvalidDeepLinkMessage => ResourceManager.GetString("InvalidDeepLinkMessage", resourceCulture);
        public static string InvalidInput => ResourceManager.GetString("InvalidInput", resourceCulture);
        public static string Keyboard => ResourceManager.GetString("Keyboard", resourceCulture);
        public static string NavigateBack => ResourceManager.GetString("NavigateBack", resourceCulture);
        public static string NetworkError => ResourceManager.GetString("NetworkError", resourceCulture);
        public static string NetworkTimeout => ResourceManager.GetString("NetworkTimeout", resourceCulture);
        public static string NoAssociatedAppInstalled => ResourceManager.GetString("NoAssociatedAppInstalled", resourceCulture);
        public static string Ok => ResourceManager.GetString("Ok", resourceCulture);
        public static string PageBottom => ResourceManager.GetString("PageBottom", resourceCulture);
        public static string PageDown => ResourceManager.GetString("PageDown", resourceCulture);
        public static string PageTop => ResourceManager.GetString("PageTop", resourceCulture);
        public static string PageUp => ResourceManager.GetString("PageUp", resourceCulture);
        public static string PermissionRequiredAlertSettingsButton => ResourceManager.GetString("PermissionRequiredAlertSettingsButton", resourceCulture);
        public static string PermissionRequiredAlertTitle => ResourceManager.GetString("PermissionRequiredAlertTitle", resourceCulture);
        public static string RealwearSelectItem => ResourceManager.GetString("RealwearSelectItem", resourceCulture);
        public static string RemoteExpertAppNotInstalled => ResourceManager.GetString("RemoteExpertAppNotInstalled", resourceCulture);
        public static string RemoteExpertWebCannotOpen => ResourceManager.GetString("RemoteExpertWebCannotOpen", resourceCulture);
        public static string ReportNotDownloaded => ResourceManager.GetString("ReportNotDownloaded", resourceCulture);
        public static string ReportNotDownloadedMessage => ResourceManager.GetString("ReportNotDownloadedMessage", resourceCulture);
        public static string ReportsNotAvailableOnDemoAccount => ResourceManager.GetString("ReportsNotAvailableOnDemoAccount", resourceCulture);
        public static string RequestHelp => ResourceManager.GetString("RequestHelp", resourceCulture);
        public static string Reset => ResourceManager.GetString("Reset", resourceCulture);
        public static string Retry => ResourceManager.GetString("Retry", resourceCulture);
        public static string RootDetectedDroid => ResourceManager.GetString("RootDetectedDroid", resourceCulture);
        public static string Save => ResourceManager.GetString("Save", resourceCulture);
        public static string ScanCode => ResourceManager.GetString("ScanCode", resourceCulture);
        public static string SelectItemRange => ResourceManager.GetString("SelectItemRange", resourceCulture);
        public static string ShowHelp => ResourceManager.GetString("ShowHelp", resourceCulture);
        public static string StoragePermissionRationale => ResourceManager.GetString("StoragePermissionRationale", resourceCulture);
        public static string StoragePermissionsDenied => ResourceManager.GetString("StoragePermissionsDenied", resourceCulture);
        public static string Sync => ResourceManager.GetString("Sync", resourceCulture);
        public static string TryAgain => ResourceManager.GetString("TryAgain", resourceCulture);
        public static string UnableToLaunchJob => ResourceManager.GetString("UnableToLaunchJob", resourceCulture);
        public static string UnableToOpenFile => ResourceManager.GetString("UnableToOpenFile", resourceCulture);
        public static string UnknownErrorRefreshingList => ResourceManager.GetString("UnknownErrorRefreshingList", resourceCulture);
        public static string Warning => ResourceManager.GetString("Warning", resourceCulture);
    }
}
