// Strongly typed access to JobDetails.resx, embedded as "WorkfloPlus.Core.LocalizationStrings.JobDetails.resources".
namespace WorkfloPlus.Core.LocalizationStrings.JobDetails
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class JobDetails
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal JobDetails()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("WorkfloPlus.Core.LocalizationStrings.JobDetails", typeof(JobDetails).Assembly);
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

        public static string AbandonJobAlertHint => ResourceManager.GetString("AbandonJobAlertHint", resourceCulture);
        public static string AbandonJobAlertMessage => ResourceManager.GetString("AbandonJobAlertMessage", resourceCulture);
        public static string AbandonJobAlertTitle => ResourceManager.GetString("AbandonJobAlertTitle", resourceCulture);
        public static string AbandonJobConfirmMessage => ResourceManager.GetString("AbandonJobConfirmMessage", resourceCulture);
        public static string AssignedLabel => ResourceManager.GetString("AssignedLabel", resourceCulture);
        public static string AuthorLabel => ResourceManager.GetString("AuthorLabel", resourceCulture);
        public static string CancelDownload => ResourceManager.GetString("CancelDownload", resourceCulture);
        public static string CannotFindWorkflow => ResourceManager.GetString("CannotFindWorkflow", resourceCulture);
        public static string CommentsLabel => ResourceManager.GetString("CommentsLabel", resourceCulture);
        public static string CommentsTitle => ResourceManager.GetString("CommentsTitle", resourceCulture);
        public static string DescriptionLabel => ResourceManager.GetString("DescriptionLabel", resourceCulture);
        public static string DetailsTitle => ResourceManager.GetString("DetailsTitle", resourceCulture);
        public static string DownloadJob => ResourceManager.GetString("DownloadJob", resourceCulture);
        public static string DownloadJobFailedAlertMessage => ResourceManager.GetString("DownloadJobFailedAlertMessage", resourceCulture);
        public static string FullCommentsButtonLabel => ResourceManager.GetString("FullCommentsButtonLabel", resourceCulture);
        public static string JobDetailsTitle => ResourceManager.GetString("JobDetailsTitle", resourceCulture);
        public static string JobVersionNotAvailableMessage => ResourceManager.GetString("JobVersionNotAvailableMessage", resourceCulture);
        public static string LargeWorkflowAlertMessage => ResourceManager.GetString("LargeWorkflowAlertMessage", resourceCulture);
        public static string LargeWorkflowAlertTitle => ResourceManager.GetString("LargeWorkflowAlertTitle", resourceCulture);
        public static string NewJobName => ResourceManager.GetString("NewJobName", resourceCulture);
        public static string OverdueText => ResourceManager.GetString("OverdueText", resourceCulture);
        public static string RestartJobButtonText => ResourceManager.GetString("RestartJobButtonText", resourceCulture);
        public static string ResumeJobButtonText => ResourceManager.GetString("ResumeJobButtonText", resourceCulture);
        public static string ScheduledJobDescriptionTitle => ResourceManager.GetString("ScheduledJobDescriptionTitle", resourceCulture);
        public static string ScheduledLabel => ResourceManager.GetString("ScheduledLabel", resourceCulture);
        public static string SizeLabel => ResourceManager.GetString("SizeLabel", resourceCulture);
        public static string StartJobButtonText => ResourceManager.GetString("StartJobButtonText", resourceCulture);
        public static string StillSyncingJobDescription => ResourceManager.GetString("StillSyncingJobDescription", resourceCulture);
        public static string StillSyncingJobTitle => ResourceManager.GetString("StillSyncingJobTitle", resourceCulture);
        public static string TemplateLabel => ResourceManager.GetString("TemplateLabel", resourceCulture);
        public static string UnableToRetrieveUserListDescription => ResourceManager.GetString("UnableToRetrieveUserListDescription", resourceCulture);
        public static string UnableToRetrieveUserListTitle => ResourceManager.GetString("UnableToRetrieveUserListTitle", resourceCulture);
        public static string UnableToStartJobInstanceErrorMessage => ResourceManager.GetString("UnableToStartJobInstanceErrorMessage", resourceCulture);
        public static string UnableToStartJobMessage => ResourceManager.GetString("UnableToStartJobMessage", resourceCulture);
        public static string UnableToStartJobTitle => ResourceManager.GetString("UnableToStartJobTitle", resourceCulture);
        public static string Update => ResourceManager.GetString("Update", resourceCulture);
        public static string VersionLabel => ResourceManager.GetString("VersionLabel", resourceCulture);
        public static string ViewReportButtonText => ResourceManager.GetString("ViewReportButtonText", resourceCulture);
        public static string WorkflowDescriptionTitle => ResourceManager.GetString("WorkflowDescriptionTitle", resourceCulture);
        public static string WorkflowNotAvailableMessage => ResourceManager.GetString("WorkflowNotAvailableMessage", resourceCulture);
    }
}
