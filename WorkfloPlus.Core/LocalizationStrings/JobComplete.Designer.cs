// Strongly typed access to JobComplete.resx, embedded as "WorkfloPlus.Core.LocalizationStrings.JobComplete.resources".
namespace WorkfloPlus.Core.LocalizationStrings.JobComplete
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class JobCompleteStrings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal JobCompleteStrings()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("WorkfloPlus.Core.LocalizationStrings.JobComplete", typeof(JobCompleteStrings).Assembly);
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

        public static string CompletedMessage => ResourceManager.GetString("CompletedMessage", resourceCulture);
        public static string MenuDashboard => ResourceManager.GetString("MenuDashboard", resourceCulture);
        public static string StartNewJob => ResourceManager.GetString("StartNewJob", resourceCulture);
        public static string Title => ResourceManager.GetString("Title", resourceCulture);
    }
}
