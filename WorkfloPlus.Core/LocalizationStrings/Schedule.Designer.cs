// Strongly typed access to Schedule.resx, embedded as "WorkfloPlus.Core.LocalizationStrings.Schedule.resources".
namespace WorkfloPlus.Core.LocalizationStrings.Schedule
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ScheduleStrings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal ScheduleStrings()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("WorkfloPlus.Core.LocalizationStrings.Schedule", typeof(ScheduleStrings).Assembly);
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

        public static string AssignedOn => ResourceManager.GetString("AssignedOn", resourceCulture);
        public static string Downloading => ResourceManager.GetString("Downloading", resourceCulture);
        public static string DownloadingPercentage => ResourceManager.GetString("DownloadingPercentage", resourceCulture);
        public static string ExistingJobs => ResourceManager.GetString("ExistingJobs", resourceCulture);
        public static string GetStarted => ResourceManager.GetString("GetStarted", resourceCulture);
        public static string NoJobsDescription => ResourceManager.GetString("NoJobsDescription", resourceCulture);
        public static string Overdue => ResourceManager.GetString("Overdue", resourceCulture);
        public static string ScheduledJobNoTasks => ResourceManager.GetString("ScheduledJobNoTasks", resourceCulture);
        public static string ScheduledJobs => ResourceManager.GetString("ScheduledJobs", resourceCulture);
        public static string StatusAbandoned => ResourceManager.GetString("StatusAbandoned", resourceCulture);
        public static string StatusActive => ResourceManager.GetString("StatusActive", resourceCulture);
        public static string StatusCompleted => ResourceManager.GetString("StatusCompleted", resourceCulture);
        public static string StatusNotScheduled => ResourceManager.GetString("StatusNotScheduled", resourceCulture);
        public static string StatusPaused => ResourceManager.GetString("StatusPaused", resourceCulture);
        public static string StatusScheduled => ResourceManager.GetString("StatusScheduled", resourceCulture);
        public static string SuggestedJobs => ResourceManager.GetString("SuggestedJobs", resourceCulture);
    }
}
