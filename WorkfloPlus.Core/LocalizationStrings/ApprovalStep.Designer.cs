// Strongly typed access to ApprovalStep.resx, embedded as "WorkfloPlus.Core.LocalizationStrings.ApprovalStep.resources".
namespace WorkfloPlus.Core.LocalizationStrings.ApprovalStep
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ApprovalStepStrings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal ApprovalStepStrings()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("WorkfloPlus.Core.LocalizationStrings.ApprovalStep", typeof(ApprovalStepStrings).Assembly);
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

        public static string CancelRequest => ResourceManager.GetString("CancelRequest", resourceCulture);
        public static string ErrorCancellingRequest => ResourceManager.GetString("ErrorCancellingRequest", resourceCulture);
        public static string ErrorCheckingStatus => ResourceManager.GetString("ErrorCheckingStatus", resourceCulture);
        public static string ErrorRequestingApproval => ResourceManager.GetString("ErrorRequestingApproval", resourceCulture);
        public static string OverrideApproval => ResourceManager.GetString("OverrideApproval", resourceCulture);
        public static string ProvideOverrideReason => ResourceManager.GetString("ProvideOverrideReason", resourceCulture);
        public static string RequestApproval => ResourceManager.GetString("RequestApproval", resourceCulture);
        public static string StatusApproved => ResourceManager.GetString("StatusApproved", resourceCulture);
        public static string StatusPending => ResourceManager.GetString("StatusPending", resourceCulture);
        public static string StatusRejected => ResourceManager.GetString("StatusRejected", resourceCulture);
        public static string StatusRequired => ResourceManager.GetString("StatusRequired", resourceCulture);
    }
}
