// Strongly typed access to Notifications.resx, embedded as "WorkfloPlus.Core.LocalizationStrings.Notifications.resources".
namespace WorkfloPlus.Core.LocalizationStrings.Notifications
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class NotificationStrings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal NotificationStrings()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("WorkfloPlus.Core.LocalizationStrings.Notifications", typeof(NotificationStrings).Assembly);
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

        public static string MultipleJobNotification => ResourceManager.GetString("MultipleJobNotification", resourceCulture);
        public static string NotificationTitle => ResourceManager.GetString("NotificationTitle", resourceCulture);
        public static string ScheduledWorkChannelDescription => ResourceManager.GetString("ScheduledWorkChannelDescription", resourceCulture);
        public static string ScheduledWorkChannelName => ResourceManager.GetString("ScheduledWorkChannelName", resourceCulture);
        public static string SingleJobNotification => ResourceManager.GetString("SingleJobNotification", resourceCulture);
    }
}
