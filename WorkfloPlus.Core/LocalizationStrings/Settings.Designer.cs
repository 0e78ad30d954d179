// Strongly typed access to Settings.resx, embedded as "WorkfloPlus.Core.LocalizationStrings.Settings.resources".
namespace WorkfloPlus.Core.LocalizationStrings.Settings
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class SettingsStrings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal SettingsStrings()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("WorkfloPlus.Core.LocalizationStrings.Settings", typeof(SettingsStrings).Assembly);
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

        public static string AreYouSureYouWantToLogout => ResourceManager.GetString("AreYouSureYouWantToLogout", resourceCulture);
        public static string Bluetooth => ResourceManager.GetString("Bluetooth", resourceCulture);
        public static string BluetoothNoDevicesAvailableMessage => ResourceManager.GetString("BluetoothNoDevicesAvailableMessage", resourceCulture);
        public static string BluetoothNoDevicesAvailableTitle => ResourceManager.GetString("BluetoothNoDevicesAvailableTitle", resourceCulture);
        public static string BuildNumber => ResourceManager.GetString("BuildNumber", resourceCulture);
        public static string IntranetModeEnabledMessage => ResourceManager.GetString("IntranetModeEnabledMessage", resourceCulture);
        public static string ItemsStillSyncing => ResourceManager.GetString("ItemsStillSyncing", resourceCulture);
        public static string Logout => ResourceManager.GetString("Logout", resourceCulture);
        public static string LogoutError => ResourceManager.GetString("LogoutError", resourceCulture);
        public static string OptimiseMediaUploadAlertMessage => ResourceManager.GetString("OptimiseMediaUploadAlertMessage", resourceCulture);
        public static string OptimiseMediaUploadTitle => ResourceManager.GetString("OptimiseMediaUploadTitle", resourceCulture);
        public static string OptimiseMediaUploadValue => ResourceManager.GetString("OptimiseMediaUploadValue", resourceCulture);
        public static string SelectBluetoothDevice => ResourceManager.GetString("SelectBluetoothDevice", resourceCulture);
        public static string TeamName => ResourceManager.GetString("TeamName", resourceCulture);
        public static string Title => ResourceManager.GetString("Title", resourceCulture);
        public static string Username => ResourceManager.GetString("Username", resourceCulture);
    }
}
