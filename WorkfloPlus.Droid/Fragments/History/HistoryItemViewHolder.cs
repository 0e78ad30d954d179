/*
 * Binds one row of the job history list to a WorkSummaryModel and keeps it current. Setup runs on
 * each bind: it moves the property-change subscription from the previously bound model to the new
 * one, stores the row position, and fills the shared-job icon, title, status text, status image
 * and sync icons. Later changes to download or sync properties redraw only the affected parts, on
 * the UI thread. A tap reports the stored position to the click listener. The tap handler is
 * attached once in the constructor, because the same holder is reused across positions.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.WorkSummary;
using WorkfloPlus.Core.LocalizationStrings.Schedule;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Core.ViewUtilities;

namespace WorkfloPlus.Droid.Fragments.History
{
    public class HistoryItemViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// These property names are matched in WorkSummaryModel_PropertyChanged; nameof keeps them
        /// in step with the model's members.
        /// </summary>
        private const string PROPERTY_NAME_IS_DOWNLOADING = nameof(WorkSummaryModel.IsDownloading);
        private const string PROPERTY_NAME_DOWNLOAD_PERCENTAGE = nameof(WorkSummaryModel.DownloadPercentage);
        private const string PROPERTY_NAME_IS_WORKFLOW_FILE_AVAILABLE = nameof(WorkSummaryModel.IsWorkflowFileAvailable);
        private const string PROPERTY_NAME_HAS_PENDING_SYNC_TASKS = nameof(WorkSummaryModel.HasPendingSyncTasks);
        private const string PROPERTY_NAME_IS_SYNCING = nameof(WorkSummaryModel.IsSyncing);
        /// <summary>
        /// The position reported on click. It is refreshed on every Setup because the holder is
        /// recycled for other positions.
        /// </summary>
        private int _index;
        private WorkSummaryModel _workSummaryModel;
        private readonly IWorkSummaryClickListener _workSummaryClickListener;
        private readonly Context _context;
        private readonly IDateTimeFormatter _dateTimeFormatter;

        private readonly ImageView _jobTypeImage;
        private readonly TextView _jobNameLabel;
        private readonly TextView _jobStatusLabel;
        private readonly ImageView _jobStatusImage;
        private readonly ImageView _imageViewSyncingIcon;
        private readonly ImageView _imageViewSyncPendingIcon;
        private readonly Animation _animationSyncingIcon;

        public HistoryItemViewHolder(IWorkSummaryClickListener workSummaryClickListener,
            View itemView,
            Context context,
            IDateTimeFormatter dateTimeFormatter) : base(itemView)
        {
            _workSummaryClickListener = workSummaryClickListener;
            _context = context;
            _dateTimeFormatter = dateTimeFormatter;

            _jobTypeImage = itemView.FindViewById<ImageView>(Resource.Id.ImageJobType);
            _jobNameLabel = itemView.FindViewById<TextView>(Resource.Id.LabelJobName);
            _jobStatusLabel = itemView.FindViewById<TextView>(Resource.Id.LabelJobStatus);
            _jobStatusImage = itemView.FindViewById<ImageView>(Resource.Id.ImageJobStatusType);
            _imageViewSyncPendingIcon = itemView.FindViewById<ImageView>(Resource.Id.ImageViewSyncPendingIcon);
            _imageViewSyncingIcon = itemView.FindViewById<ImageView>(Resource.Id.ImageViewSyncingIcon);
            _animationSyncingIcon = AnimationUtils.LoadAnimation(context, Resource.Animation.rotate);

            itemView.Click += ItemView_Click;
        }
        
        public void Setup(WorkSummaryModel workSummary,
            int index)
        {
            // The holder is reused for other rows, so the previous model's subscription is removed
            // first. Otherwise every model this holder has shown would keep triggering redraws of
            // the current row.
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

        private void UpdateSharedJobImage(bool isSharedJob)
        {
            _jobTypeImage.Visibility = isSharedJob ? ViewStates.Visible : ViewStates.Gone;
        }

        private void SetStatusText()
        {
            var statusText = CalculateStatusText();
            _jobStatusLabel.Text = statusText;
        }

        private void UpdateSyncStatus()
        {
            // Syncing takes precedence over pending tasks: a job that is both syncing and pending
            // shows only the spinning icon.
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
                // Stops any spin left over from an earlier syncing state bound to this holder.
                _imageViewSyncingIcon.ClearAnimation();
            }
            else
            {
                _imageViewSyncPendingIcon.Visibility = ViewStates.Gone;
                _imageViewSyncingIcon.Visibility = ViewStates.Gone;
                _imageViewSyncingIcon.ClearAnimation();
            }
        }

        private string CalculateStatusText()
        {
            string statusText;

            if (_workSummaryModel.IsDownloading)
            {
                // A percentage of 0 shows the plain downloading text. A value such as 40 is
                // formatted into the percentage string instead.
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
                // Date must have a value whenever the job is not downloading, since reading Value
                // on an empty nullable throws. The date is formatted relative to the current time,
                // in the UI culture.
                var dateString = _dateTimeFormatter.PartialDateShortTime(_workSummaryModel.Date.Value.ToUniversalTime(), DateTimeOffset.Now, Thread.CurrentThread.CurrentUICulture);
                switch (_workSummaryModel.Status)
                {
                    // Completed and abandoned jobs prefix the date with their status word; every
                    // other status shows the date alone.
                    case JobInstanceStatus.COMPLETED:
                    {
                        statusText = $"{ScheduleStrings.StatusCompleted} {dateString}";
                        break;
                    }
                    case JobInstanceStatus.ABANDONED:
                    {
                        statusText = $"{ScheduleStrings.StatusAbandoned} {dateString}";
                        break;
                    }
                    default:
                    {
                        statusText = dateString;
                        break;
                    }
                }
            }

            return statusText;
        }

        private void SetStatusImage()
        {
            // 0 means this status has no image.
            var imageResource = 0;
            
            switch (_workSummaryModel.Status)
            {
                case JobInstanceStatus.COMPLETED:
                    imageResource = Resource.Drawable.check;
                    break;
                case JobInstanceStatus.ABANDONED:
                    imageResource = Resource.Drawable.cross_hazard;
                    break;
                default:
                    break;
            }

            if (imageResource != 0)
            {
                var drawable =  AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(_context.Resources, imageResource, null);
                _jobStatusImage.SetImageDrawable(drawable);
                _jobStatusImage.Visibility = ViewStates.Visible;
            }
            else
            {
                // Invisible rather than Gone keeps the image's space, so the row layout is the
                // same whether or not an image is shown.
                _jobStatusImage.Visibility = ViewStates.Invisible;
            }
        }

        private void WorkSummaryModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Download-related changes redraw the status text and image. The update is posted
                // to the UI thread through the Activity, and it is skipped when the context is not
                // an Activity.
                case PROPERTY_NAME_IS_DOWNLOADING:
                case PROPERTY_NAME_DOWNLOAD_PERCENTAGE:
                case PROPERTY_NAME_IS_WORKFLOW_FILE_AVAILABLE:
                    (_context as Android.App.Activity)?.RunOnUiThread(() =>
                    {
                        SetStatusText();
                        SetStatusImage();
                    });
                    break;
                // Sync-related changes redraw only the sync icons, also on the UI thread.
                case PROPERTY_NAME_HAS_PENDING_SYNC_TASKS:
                case PROPERTY_NAME_IS_SYNCING:
                    (_context as Android.App.Activity)?.RunOnUiThread(UpdateSyncStatus);
                    break;
            }
        }
        
        private void ItemView_Click(object sender,
            EventArgs e)
        {
            _workSummaryClickListener.WorkSummaryItemSelected(_index);
        }
    }
}
