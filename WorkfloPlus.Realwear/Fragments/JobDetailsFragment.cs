/*
 * Shows the job's detail rows from JobDetailsViewModel and keeps them current. UpdateView fills
 * every row when the view is created, and again on each view model property change while the
 * fragment is started. Changes to FileDownloadProgress are the one exception and cause no redraw.
 * A row is shown only when its view model flag holds and its text is not blank. The handler is
 * attached in OnStart and removed in OnStop, so a stopped fragment receives no updates.
 */
using System.ComponentModel;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using WorkfloPlus.Core.LocalizationStrings.JobDetails;
using WorkfloPlus.Core.ViewModels;

namespace WorkfloPlus.Realwear.Fragments
{
    /// <summary>
    /// The Details tab of the job details screen: name, state, workflow, version, author, size and
    /// when it was scheduled or assigned; rows without a value are hidden.
    /// </summary>
    public class JobDetailsFragment : Fragment
    {
        private readonly JobDetailsViewModel _viewModel;
        /// <summary>
        /// This holds the inflated layout so UpdateView can find the row labels later; it is null
        /// until OnCreateView runs.
        /// </summary>
        private View _view;

        public JobDetailsFragment(JobDetailsViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _view = inflater.Inflate(Resource.Layout.fragment_job_details, container, false);
            UpdateView();
            return _view;
        }

        public override void OnStart()
        {
            base.OnStart();
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void OnStop()
        {
            base.OnStop();
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // No row shows download progress, so those changes skip the redraw. Every other
            // property change redraws all rows.
            if (e.PropertyName != nameof(JobDetailsViewModel.FileDownloadProgress))
            {
                // When the fragment is detached, Activity is null and the update is skipped.
                Activity?.RunOnUiThread(UpdateView);
            }
        }

        private void UpdateView()
        {
            // Guards against a change arriving before the view has been inflated.
            if (_view == null)
            {
                return;
            }

            // Title and status pass true, so they are hidden only when their text is blank.
            SetRow(Resource.Id.label_job_title, true, _viewModel.TitleDisplayText);
            SetRow(Resource.Id.label_job_status, true, _viewModel.GetStatusText());
            SetRow(Resource.Id.label_job_overdue, _viewModel.ShowOverdueFlag, JobDetails.OverdueText);
            // A labelled row's text is never blank while its label string is not blank. For
            // example, a null TemplateText still gives "<label>: ", so only ShowTemplateText
            // decides whether the row is visible.
            SetRow(Resource.Id.label_job_template, _viewModel.ShowTemplateText, $"{JobDetails.TemplateLabel}: {_viewModel.TemplateText}");
            SetRow(Resource.Id.label_job_version, _viewModel.WorkflowAvailable, $"{JobDetails.VersionLabel}: {_viewModel.VersionText}");
            SetRow(Resource.Id.label_job_author, _viewModel.ShowAuthorText, $"{JobDetails.AuthorLabel}: {_viewModel.AuthorText}");
            SetRow(Resource.Id.label_job_size, _viewModel.ShowFileSizeText, $"{JobDetails.SizeLabel}: {_viewModel.FileSizeText}");
            SetRow(Resource.Id.label_job_scheduled, _viewModel.ShowScheduledText, $"{JobDetails.ScheduledLabel}: {_viewModel.ScheduledText}");
            SetRow(Resource.Id.label_job_assigned, _viewModel.ShowAssignedText, $"{JobDetails.AssignedLabel}: {_viewModel.ScheduledAssignedText}");
        }

        private void SetRow(int id, bool show, string text)
        {
            var label = _view.FindViewById<TextView>(id);
            label.Text = text;
            // For example, with show true and text "  ", the row is Gone; with show false, it is
            // Gone whatever the text.
            label.Visibility = show && !string.IsNullOrWhiteSpace(text) ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
