/*
 * Empty-state row for the schedule list. The constructor looks up the image, two labels and the
 * button once and wires the button to the view model. Setup only fills in the image and the
 * localized text, so binding can repeat without adding more click handlers.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using WorkfloPlus.Core.LocalizationStrings.Schedule;
using WorkfloPlus.Core.ViewModels;
namespace WorkfloPlus.Droid.Fragments.Schedule
{ 
    public class NoJobsItemViewHolder:RecyclerView.ViewHolder
    {
        ImageView _imageview_no_jobs;
        TextView _labelGetStarted;
        TextView _labelNoJobs;
        ScheduleViewModel _viewmodel;
        Button _buttonNoJobs;
        public NoJobsItemViewHolder(ScheduleViewModel viewmodel,View itemView) : base(itemView)
        {
            _imageview_no_jobs = itemView.FindViewById<ImageView>(Resource.Id.imageview_no_jobs);
            _labelGetStarted = itemView.FindViewById<TextView>(Resource.Id.label_get_started);
            _labelNoJobs = itemView.FindViewById<TextView>(Resource.Id.label_no_jobs);
            _viewmodel = viewmodel;
            _buttonNoJobs = itemView.FindViewById<Button>(Resource.Id.button_no_jobs);
           // Subscribed once per holder here rather than in Setup, so rebinding never adds a
           // second handler.
           _buttonNoJobs.Click += delegate {_viewmodel.NewJobsSelected();};
        }
        public void Setup()
        {
            _imageview_no_jobs.SetImageResource(Resource.Drawable.ic_nojobs_schedule);    
            _labelGetStarted.Text = ScheduleStrings.GetStarted;
            _labelNoJobs.Text = ScheduleStrings.NoJobsDescription;

        }
    }
}
