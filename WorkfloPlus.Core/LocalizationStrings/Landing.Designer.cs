// Strongly typed access to Landing.resx, embedded as "WorkfloPlus.Core.LocalizationStrings.Landing.resources".
namespace WorkfloPlus.Core.LocalizationStrings.Landing
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class LandingStrings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal LandingStrings()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("WorkfloPlus.Core.LocalizationStrings.Landing", typeof(LandingStrings).Assembly);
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

        public static string History => ResourceManager.GetString("History", resourceCulture);
        public static string HistoryRealwear => ResourceManager.GetString("HistoryRealwear", resourceCulture);
        public static string Jobs => ResourceManager.GetString("Jobs", resourceCulture);
        public static string NewJob => ResourceManager.GetString("NewJob", resourceCulture);
        public static string ScanCode => ResourceManager.GetString("ScanCode", resourceCulture);
        public static string Settings => ResourceManager.GetString("Settings", resourceCulture);
        public static string ShowJobs => ResourceManager.GetString("ShowJobs", resourceCulture);
        public static string ShowSchedule => ResourceManager.GetString("ShowSchedule", resourceCulture);
        public static string ShowSettings => ResourceManager.GetString("ShowSettings", resourceCulture);
    }
}
