/*
 * Binds one job summary row in the schedule list and keeps it live while the row shows that
 * summary. Setup moves the PropertyChanged subscription to the new model and stores the row index
 * for clicks. It then fills the shared-job icon, title, status text, status icon and sync icons
 * from the model. Later changes to download or sync properties arrive through
 * WorkSummaryModel_PropertyChanged, which redraws only the affected parts on the UI thread. Those
 * live updates happen only when the context is an Activity.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Core.Content.Resources;
using AndroidX.RecyclerView.Widget;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.WorkSummary;
using Cyriro.Mobile.Models.Scheduler;
using WorkfloPlus.Core.LocalizationStrings.Schedule;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Core.ViewUtilities;

namespace WorkfloPlus.Droid.Fragments.Schedule
{
    public class ScheduleItemViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Position given at the last Setup; the click listener receives this index rather than the
        /// model.
        /// </summary>
        int _index;

        /// <summary>
        /// Model currently bound, kept so its PropertyChanged handler can be detached when the
        /// holder is rebound.
        /// </summary>
        WorkSummaryModel _workSummaryModel;
        readonly IWorkSummaryClickListener _workSummaryClickListener;
        readonly Context _context;
        readonly IDateTimeFormatter _dateTimeFormatter;

        readonly ImageView _jobTypeImage;
        readonly TextView _jobNameLabel;
        readonly TextView _jobStatusLabel;
        readonly ImageView _jobStatusImage;
        readonly ImageView _imageViewSyncingIcon;
        readonly ImageView _imageViewSyncPendingIcon;
        /// <summary>
        /// Loaded once per holder and reused for every start and clear of the syncing icon's
        /// rotation.
        /// </summary>
        readonly Animation _animationSyncingIcon;

        public ScheduleItemViewHolder (IWorkSummaryClickListener workSummaryClickListener, View itemView, Context context, IDateTimeFormatter dateTimeFormatter) : base(itemView)
        {
            _workSummaryClickListener = workSummaryClickListener;
            _context = context;
            _dateTimeFormatter = dateTimeFormatter;

            _jobTypeImage = itemView.FindViewById<ImageView>(Resource.Id.imageview_jobtype);
            _jobNameLabel = itemView.FindViewById<TextView>(Resource.Id.label_name);
            _jobStatusLabel = itemView.FindViewById<TextView>(Resource.Id.label_status);
            _jobStatusImage = itemView.FindViewById<ImageView>(Resource.Id.imageview_status);

            _imageViewSyncPendingIcon = itemView.FindViewById<ImageView>(Resource.Id.worksummary_item_sync_icon);
            _imageViewSyncingIcon = itemView.FindViewById<ImageView>(Resource.Id.worksummary_item_syncing_icon);
            _animationSyncingIcon = AnimationUtils.LoadAnimation(context, Resource.Animation.syncing_icon_rotation);

            // Attached once here; clicks always report the index from the most recent Setup.
            itemView.Click += ItemView_Click;
        }

        public void Setup(WorkSummaryModel workSummary, int index)
        {
            // A recycled holder is still subscribed to its previous model. Detaching first stops
            // that model's later changes from redrawing a row that now shows a different job.
            if (_workSummaryModel != null)
            {
                _workSummaryModel.PropertyChanged -= WorkSummaryModel_PropertyChanged;
            }

            _workSummaryModel = workSummary;
            _workSummaryModel.PropertyChanged += WorkSummaryModel_PropertyChanged;

            _index = index;

            UpdateSharedJobImage(workSummary.IsGroup);

            _jobNameLabel.Text = workSummary.Title;

            SetStatusText();
            SetStatusImage();

            UpdateSyncStatus();
        }

        void UpdateSharedJobImage(bool isSharedJob)
        {
            _jobTypeImage.Visibility = isSharedJob ? ViewStates.Visible : ViewStates.Gone;
        }

        void SetStatusText()
        {
            string statusText = CalculateStatusText();

            // Appends two spaces and the localized overdue word, and colours just that word.
            // Example: if the status is 12 characters and the overdue word is 7, the text is 21
            // long and the span covers 14 to 21.
            if (_workSummaryModel.IsOverdue)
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
        /// Syncing takes priority over pending tasks: a syncing item shows only the spinning icon,
        /// even when tasks are also pending. The rotation is cleared whenever the spinner is
        /// hidden.
        /// </summary>
        void UpdateSyncStatus()
        {
            if (_workSummaryModel.IsSyncing)
            {
                _imageViewSyncPendingIcon.Visibility = ViewStates.Gone;
                _imageViewSyncingIcon.Visibility = ViewStates.Visible;
                _imageViewSyncingIcon.StartAnimation(_animationSyncingIcon);
            }
            else if (_workSummaryModel.HasPendingSyncTasks)
            {
                _imageViewSyncPendingIcon.Visibility = ViewStates.Visible;
                _imageViewSyncingIcon.Visibility = ViewStates.Gone;
                _imageViewSyncingIcon.ClearAnimation();
            }
            else
            {
                _imageViewSyncPendingIcon.Visibility = ViewStates.Gone;
                _imageViewSyncingIcon.Visibility = ViewStates.Gone;
                _imageViewSyncingIcon.ClearAnimation();
            }
        }

        /// <summary>
        /// Downloading text wins over the job status. Otherwise the date is converted to UTC,
        /// formatted relative to now in the UI culture, and prefixed by the status word, or shown
        /// alone for any other status.
        /// </summary>
        string CalculateStatusText()
        {
            string statusText;

            if (_workSummaryModel.IsDownloading)
            {
                // A percentage of zero shows the plain downloading text. For example, 0 gives the
                // downloading text, while 40 fills the percentage format with 40.
                if (_workSummaryModel.DownloadPercentage > 0)
                {
                    statusText = string.Format(ScheduleStrings.DownloadingPercentage, _workSummaryModel.DownloadPercentage);
                }
                else
                {
                    statusText = ScheduleStrings.Downloading;
                }
            }
            else
            {
                var dateFormatted = _dateTimeFormatter.PartialDateShortTime(_workSummaryModel.Date.Value.ToUniversalTime(), DateTimeOffset.Now, System.Threading.Thread.CurrentThread.CurrentUICulture);

                switch (_workSummaryModel.Status)
                {
                    case JobInstanceStatus.Abandoned:
                        statusText = ScheduleStrings.StatusAbandoned + " " + dateFormatted;
                        break;
                    case JobInstanceStatus.Complete:
                        statusText = ScheduleStrings.StatusCompleted + " " + dateFormatted;
                        break;
                    case JobInstanceStatus.Paused:
                        statusText = ScheduleStrings.StatusPaused + " " + dateFormatted;
                        break;
                    case JobInstanceStatus.Active:
                        statusText = ScheduleStrings.StatusActive + " " + dateFormatted;
                        break;
                    default:
                        statusText = dateFormatted;
                        break;
                }
            }

            return statusText;
        }

        void SetStatusImage()
        {
            // Zero means no icon. It stays zero for a downloading item without a file and for any
            // status outside the four listed.
            int resourceId = 0;

            if (_workSummaryModel.IsWorkflowFileAvailable)
            {
                switch (_workSummaryModel.Status)
                {
                    case JobInstanceStatus.Active:
                        resourceId = Resource.Drawable.ic_job_active;
                        break;
                    case JobInstanceStatus.Paused:
                        resourceId = Resource.Drawable.ic_job_paused;
                        break;
                    case JobInstanceStatus.Complete:
                        resourceId = Resource.Drawable.ic_job_complete;
                        break;
                    case JobInstanceStatus.Abandoned:
                        resourceId = Resource.Drawable.ic_job_abandoned;
                        break;
                    default:
                        break;
                }
            }
            else if (!_workSummaryModel.IsDownloading)
            {
                resourceId = Resource.Drawable.ic_download;
            }

            if (resourceId != 0)
            {
                var drawable = ResourcesCompat.GetDrawable(_context.Resources, resourceId, null);

                _jobStatusImage.SetImageDrawable(drawable);

                _jobStatusImage.Visibility = ViewStates.Visible;
            }
            else
            {
                // Invisible rather than Gone, so the row layout keeps the icon's space.
                _jobStatusImage.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Refreshes only what depends on the changed property; others, such as the title or
        /// overdue flag, are redrawn only at the next Setup. Views are touched through
        /// RunOnUiThread so that events raised on another thread still update them on the UI
        /// thread. Nothing updates when the context is not an Activity.
        /// </summary>
        void WorkSummaryModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // These names must match the model's property names exactly; a renamed property
                // would stop triggering the refresh.
                case "IsDownloading":
                case "DownloadPercentage":
                case "IsWorkflowFileAvailable":
                    (_context as Activity)?.RunOnUiThread(() =>
                    {
                        SetStatusText();
                        SetStatusImage();
                    });
                    break;
                case "IsSyncing":
                case "HasPendingSyncTasks":
                    (_context as Activity)?.RunOnUiThread(() =>
                    {
                        UpdateSyncStatus();
                    });
                    break;
            }
        }

        void ItemView_Click(object sender, EventArgs e)
        {
            _workSummaryClickListener.WorkSummaryItemSelected(_index);
        }
    }
}
