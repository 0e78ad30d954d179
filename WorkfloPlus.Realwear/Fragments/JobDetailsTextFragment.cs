/*
 * Shows one titled text with a button that opens it in full in the text detail activity. The
 * title, button label, host activity and view model all come from the constructor. Text may be set
 * before or after the view exists: the setter writes to the label only once it has been found, and
 * OnCreateView copies in any stored text. The full-text screen is headed by
 * TextDetailActivityHeadingText when it is set, otherwise by the job's title display text.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Realwear.Activities.Navigation;

namespace WorkfloPlus.Realwear.Fragments
{
    /// <summary>
    /// A tab of the job details screen with one text (the comments): its start, and a button that
    /// opens it in full, page by page, under TextDetailActivityHeadingText.
    /// </summary>
    public class JobDetailsTextFragment : Fragment
    {
        private readonly JobDetailsViewModel _viewModel;
        /// <summary>
        /// The activity passed in is used for interaction reporting and for starting the detail
        /// activity, rather than Fragment.Activity.
        /// </summary>
        private readonly Activity _activity;
        private readonly string _title;
        private readonly string _buttonLabel;
        /// <summary>
        /// This field keeps the text while no view exists, so a value set before OnCreateView is
        /// not lost.
        /// </summary>
        private string _text;
        private TextView _labelText;
        private Button _buttonFullText;

        public JobDetailsTextFragment(JobDetailsViewModel viewModel, Activity activity, string title, string buttonLabel)
        {
            _viewModel = viewModel;
            _activity = activity;
            _title = title;
            _buttonLabel = buttonLabel;
        }

        /// <summary>
        /// When this is left null, the full-text screen falls back to the view model's
        /// TitleDisplayText.
        /// </summary>
        public string TextDetailActivityHeadingText { get; set; }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                // Before OnCreateView, the label is null and only the backing field changes.
                if (_labelText != null)
                {
                    _labelText.Text = value;
                }
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_job_details_text, container, false);
            view.FindViewById<TextView>(Resource.Id.label_text_title).Text = _title;
            _labelText = view.FindViewById<TextView>(Resource.Id.label_text);
            // Copies in any text set before the view was created.
            _labelText.Text = _text;
            _buttonFullText = view.FindViewById<Button>(Resource.Id.button_full_text);
            _buttonFullText.Text = _buttonLabel;
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // The handler is attached per start and removed in OnStop, so repeated starts do not
            // stack click handlers.
            _buttonFullText.Click += ButtonFullText_Click;
        }

        public override void OnStop()
        {
            base.OnStop();
            _buttonFullText.Click -= ButtonFullText_Click;
        }

        private void ButtonFullText_Click(object sender, EventArgs e)
        {
            _activity.OnUserInteraction();
            // _text is read at click time, so the detail screen gets the latest value given to
            // Text.
            _activity.StartActivity(TextDetailActivityNavigation.CreateNavigationIntent(_activity, _title,
                TextDetailActivityHeadingText ?? _viewModel.TitleDisplayText, _text));
        }
    }
}
