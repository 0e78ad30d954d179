/*
 * Binds one scheduled-job row. Setup stores the model and its index, then sets the circle marker,
 * title and status text. Unlike the job summary row it does not listen for model changes, so the
 * row changes only when it is bound again. Tapping the row passes the stored index to the view
 * model's ScheduledJobSelected.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Text.Style;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content.Resources;
using AndroidX.RecyclerView.Widget;
using Cyriro.Mobile.Models.WorkSummary;
using WorkfloPlus.Core.LocalizationStrings.Schedule;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewUtilities;
using Cyriro.Mobile.Models.Scheduler;

namespace WorkfloPlus.Droid.Fragments.Schedule
{
    public class ScheduledJobViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Index from the latest Setup, reported on click.
        /// </summary>
        int _index;

        WorkSummaryScheduledJobModel _workSummaryScheduledJobModel;

        readonly ScheduleViewModel _viewModel;
        readonly Context _context;
        readonly IDateTimeFormatter _dateTimeFormatter;


        readonly ImageView _jobTypeImage;
        readonly TextView _jobNameLabel;
        readonly TextView _jobStatusLabel;
        

        public ScheduledJobViewHolder(ScheduleViewModel viewModel, View itemView, Context context, IDateTimeFormatter dateTimeFormatter) : base(itemView)
        {
            _viewModel = viewModel;
            _context = context;
            _dateTimeFormatter = dateTimeFormatter;

            _jobTypeImage = itemView.FindViewById<ImageView>(Resource.Id.imageview_jobtype);
            _jobNameLabel = itemView.FindViewById<TextView>(Resource.Id.label_name);
            _jobStatusLabel = itemView.FindViewById<TextView>(Resource.Id.label_status);
            

            // Registered once; the click reads _index at tap time, so rebinding only needs to
            // update the field.
            itemView.Click += ItemView_Click;
        }

        public void Setup(WorkSummaryScheduledJobModel workSummaryScheduledJobModel, int index)
        {
            _index = index;
            _workSummaryScheduledJobModel = workSummaryScheduledJobModel;
            SetNewCircleImage();
            _jobNameLabel.Text = workSummaryScheduledJobModel.Title;

            SetStatusText();
        }

        /// <summary>
        /// Uses the priority circle when the job is overdue or marked priority, and the plain
        /// circle otherwise. The marker is shown for pending or overdue jobs; any other job keeps
        /// it Invisible, which still reserves its space. Example: a priority job that is neither
        /// pending nor overdue gets the priority drawable but stays hidden.
        /// </summary>
        private void SetNewCircleImage()
        {
            var resourceCircle = (_workSummaryScheduledJobModel.IsOverdue || _workSummaryScheduledJobModel.Priority) ? Resource.Drawable.ic_circle_priority : Resource.Drawable.ic_circle;
            var circleDrawable = ResourcesCompat.GetDrawable(_context.Resources, resourceCircle, null);
            _jobTypeImage.SetImageDrawable(circleDrawable);
            _jobTypeImage.Visibility = ((_workSummaryScheduledJobModel.Status == ScheduledJobState.Pending) || _workSummaryScheduledJobModel.IsOverdue ||(_workSummaryScheduledJobModel.Status == ScheduledJobState.Pending && _workSummaryScheduledJobModel.Priority)) ? ViewStates.Visible : ViewStates.Invisible;
        }

        void SetStatusText()
        {
            string statusText = CalculateStatusText();

            // Same overdue styling as the job summary row: two spaces and the overdue word are
            // appended, and only that word's range is coloured with errorAccent.
            if (_workSummaryScheduledJobModel.IsOverdue)
            {
                statusText += "  " + ScheduleStrings.Overdue;

                var spannable = new SpannableString(statusText);

                Color color = new Color(ResourcesCompat.GetColor(_context.Resources, Resource.Color.errorAccent, null));

                spannable.SetSpan(new ForegroundColorSpan(color), statusText.Length - ScheduleStrings.Overdue.Length, statusText.Length, SpanTypes.ExclusiveExclusive);

                _jobStatusLabel.TextFormatted = spannable;
            }
            else
            {
                _jobStatusLabel.Text = statusText;
            }
        }

        /// <summary>
        /// Starts as not scheduled and keeps that text when neither date is set. A due-by date
        /// takes precedence over the updated date. Without one, the updated date is labelled as
        /// assigned for pending or new jobs and as active for any other state. Dates are formatted
        /// relative to now in the current UI culture.
        /// </summary>
        string CalculateStatusText()
        {
            string statusText=ScheduleStrings.StatusNotScheduled;

            if(_workSummaryScheduledJobModel.DueByDate.HasValue)
            {
                var dueDateFormatted = _dateTimeFormatter.PartialDateShortTime(_workSummaryScheduledJobModel.DueByDate.Value, DateTimeOffset.Now, System.Threading.Thread.CurrentThread.CurrentUICulture);

                statusText = ScheduleStrings.StatusScheduled + " " + dueDateFormatted;

            }
            else if(_workSummaryScheduledJobModel.Updated.HasValue)
            {
                var updatedFormatted = _dateTimeFormatter.PartialDateShortTime(_workSummaryScheduledJobModel.Updated.Value, DateTimeOffset.Now, System.Threading.Thread.CurrentThread.CurrentUICulture);

                if (_workSummaryScheduledJobModel.Status==ScheduledJobState.Pending || _workSummaryScheduledJobModel.Status==ScheduledJobState.New)
                {
                    statusText = ScheduleStrings.AssignedOn + " " + updatedFormatted;
                }
                else
                {
                    statusText = ScheduleStrings.StatusActive + " " + updatedFormatted;
                }                  
            }

            return statusText;
        }

        void ItemView_Click(object sender, EventArgs e)
        {
            _viewModel.ScheduledJobSelected(_index);
        }
    }
}
