/*
 * Fills the Description tab of the job details screen from the JobDetailsViewModel passed to the
 * constructor. The tab has two sections, the scheduled job's description and the workflow's, and
 * each section is a label and a button. Visibility and text are read once, when the view is
 * created, not on later view model changes. Button handlers are attached only between OnStart and
 * OnStop. Tapping a button opens the text detail activity with that section's title, the job's
 * title display text and the current description.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using WorkfloPlus.Core.LocalizationStrings.JobDetails;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Realwear.Activities.Navigation;

namespace WorkfloPlus.Realwear.Fragments
{
    /// <summary>
    /// The Description tab of the job details screen: the scheduled job's description and the
    /// workflow's, each with a button (its voice command) that opens it in full.
    /// </summary>
    public class JobDetailsDescriptionFragment : Fragment
    {
        private readonly JobDetailsViewModel _viewModel;
        /// <summary>
        /// These buttons are assigned in OnCreateView and must exist before OnStart attaches their
        /// handlers.
        /// </summary>
        private Button _buttonScheduledDescription;
        private Button _buttonWorkflowDescription;

        public JobDetailsDescriptionFragment(JobDetailsViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_job_details_description, container, false);
            _buttonScheduledDescription = view.FindViewById<Button>(Resource.Id.button_scheduled_description);
            _buttonWorkflowDescription = view.FindViewById<Button>(Resource.Id.button_workflow_description);
            _buttonScheduledDescription.Text = JobDetails.ScheduledJobDescriptionTitle;
            _buttonWorkflowDescription.Text = JobDetails.WorkflowDescriptionTitle;
            // Each section's visibility follows its own view model flag, ShowScheduledDescription
            // for the first and ShowDescription for the second.
            SetSection(view, _buttonScheduledDescription, Resource.Id.label_scheduled_description, _viewModel.ShowScheduledDescription, _viewModel.ScheduledJobDescription);
            SetSection(view, _buttonWorkflowDescription, Resource.Id.label_workflow_description, _viewModel.ShowDescription, _viewModel.DescriptionText);
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            _buttonScheduledDescription.Click += ButtonScheduledDescription_Click;
            _buttonWorkflowDescription.Click += ButtonWorkflowDescription_Click;
        }

        public override void OnStop()
        {
            base.OnStop();
            _buttonScheduledDescription.Click -= ButtonScheduledDescription_Click;
            _buttonWorkflowDescription.Click -= ButtonWorkflowDescription_Click;
        }

        private static void SetSection(View view, Button button, int labelId, bool show, string text)
        {
            var label = view.FindViewById<TextView>(labelId);
            // The text is set even when the section is hidden, so the label is filled if it is
            // shown later.
            label.Text = text;
            // The chained assignment gives the label and its button the same visibility. With show
            // false both are Gone, so the section takes no space and its button cannot be pressed.
            label.Visibility = button.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// The description is read from the view model at click time, so the full view shows its
        /// current value even if the label, filled at creation, is older.
        /// </summary>
        private void ButtonScheduledDescription_Click(object sender, EventArgs e) =>
            ShowFullText(JobDetails.ScheduledJobDescriptionTitle, _viewModel.ScheduledJobDescription);

        private void ButtonWorkflowDescription_Click(object sender, EventArgs e) =>
            ShowFullText(JobDetails.WorkflowDescriptionTitle, _viewModel.DescriptionText);

        private void ShowFullText(string title, string text)
        {
            // The handlers run only while the fragment is started, when Activity refers to the
            // hosting activity.
            Activity.OnUserInteraction();
            // The section title becomes the detail screen's title, and the job's title display
            // text becomes its heading.
            StartActivity(TextDetailActivityNavigation.CreateNavigationIntent(Activity, title, _viewModel.TitleDisplayText, text));
        }
    }
}
