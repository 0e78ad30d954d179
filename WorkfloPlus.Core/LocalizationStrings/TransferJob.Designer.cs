// Strongly typed access to TransferJob.resx, embedded as "WorkfloPlus.Core.LocalizationStrings.TransferJob.resources".
namespace WorkfloPlus.Core.LocalizationStrings.TransferJob
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class TransferJobStrings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal TransferJobStrings()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("WorkfloPlus.Core.LocalizationStrings.TransferJob", typeof(TransferJobStrings).Assembly);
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

        public static string AssignJob => ResourceManager.GetString("AssignJob", resourceCulture);
        public static string Title => ResourceManager.GetString("Title", resourceCulture);
        public static string TransferJobDescription => ResourceManager.GetString("TransferJobDescription", resourceCulture);
        public static string UnableToTransferJobDescription => ResourceManager.GetString("UnableToTransferJobDescription", resourceCulture);
        public static string UnableToTransferJobTitle => ResourceManager.GetString("UnableToTransferJobTitle", resourceCulture);
    }
}
