/*
 * Binds one work summary to a list row, showing its title, a download status line and a "not
 * downloaded" icon. Setup subscribes to the model's PropertyChanged so the status line and icon
 * refresh while a download runs. Those refreshes are posted to the UI thread through the context
 * cast to Activity. A tap on the row hands the position stored by Setup to the adapter. The status
 * methods read _workSummaryModel, so Setup must run before any of them.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content.Resources;
using AndroidX.RecyclerView.Widget;
using Cyriro.Mobile.Models.WorkSummary;
using System;
using System.ComponentModel;
using WorkfloPlus.Core.LocalizationStrings.Schedule;

namespace WorkfloPlus.Droid.Activities.NewJob
{
    public class NewJobItemViewHolder : RecyclerView.ViewHolder
    {
        private WorkSummaryModel _workSummaryModel;

        /// <summary>
        /// Resolves the same view id as _jobNameLabel, so both refer to one label.
        /// </summary>
        public TextView JobName { get; private set; }

        private readonly TextView _jobNameLabel;
        private readonly TextView _jobStatusLabel;
        private readonly ImageView _jobStatusImage;

        private readonly NewJobAdapter _adapter;
        private readonly Context _context;

        /// <summary>
        /// Setup assigns this, and the click handler reports it to the adapter.
        /// </summary>
        public int ItemPosition { get; set; }

        public NewJobItemViewHolder(NewJobAdapter adapter, View itemView, Context context) : base(itemView)
        {
            _adapter = adapter;
            _context = context;

            JobName = itemView.FindViewById<TextView>(Resource.Id.jobNameLabel);

            _jobNameLabel = itemView.FindViewById<TextView>(Resource.Id.jobNameLabel);
            _jobStatusLabel = itemView.FindViewById<TextView>(Resource.Id.statusLabel);
            _jobStatusImage = itemView.FindViewById<ImageView>(Resource.Id.imgJobIcon);

            itemView.Click += ItemView_Click;
        }

        public void Setup(WorkSummaryModel workSummary, int index)
        {
            // A recycled holder is still subscribed to its previous model; unsubscribing stops
            // that item's changes from redrawing this row.
            if(_workSummaryModel != null)
            {
                _workSummaryModel.PropertyChanged -= WorkSummaryModel_PropertyChanged;
            }

            _workSummaryModel = workSummary;
            _workSummaryModel.PropertyChanged += WorkSummaryModel_PropertyChanged;

            ItemPosition = index;

            _jobNameLabel.Text = workSummary.Title;

            SetJobStatus();
            SetStatusImage();
        }

        private void SetJobStatus()
        {
            if (_workSummaryModel.IsDownloading)
            {
                var status = string.Empty;

                // A percentage of 0 shows the plain "downloading" text; a value such as 40 is
                // formatted into the percentage string.
                if (_workSummaryModel.DownloadPercentage > 0)
                {
                    status = string.Format(ScheduleStrings.DownloadingPercentage, _workSummaryModel.DownloadPercentage);
                }
                else
                {
                    status = ScheduleStrings.Downloading;
                }

                _jobStatusLabel.Visibility = ViewStates.Visible;
                _jobStatusLabel.Text = status;
            }
            else
            {
                _jobStatusLabel.Visibility = ViewStates.Gone;
            }
        }

        private void SetStatusImage()
        {
            var imageSource = 0;

            // The icon is chosen only when the file is unavailable and no download is in progress;
            // otherwise imageSource stays 0.
            if (!_workSummaryModel.IsWorkflowFileAvailable && !_workSummaryModel.IsDownloading)
            {
                imageSource = Resource.Drawable.notdownloaded;
            }

            if (imageSource != 0)
            {
                var drawable = ResourcesCompat.GetDrawable(_context.Resources, imageSource, null);
                _jobStatusImage.SetImageDrawable(drawable);
                _jobStatusImage.Visibility = ViewStates.Visible;
            }
            else
            {
                // Invisible rather than Gone keeps the icon's space, so the row layout does not
                // shift.
                _jobStatusImage.Visibility = ViewStates.Invisible;
            }
        }

        private void WorkSummaryModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Model changes may be raised off the UI thread, so view updates are marshalled with
            // RunOnUiThread; if the context is not an Activity, no refresh happens. Other property
            // names are ignored.
            switch(e.PropertyName)
            {
                case nameof(WorkSummaryModel.IsDownloading):
                case nameof(WorkSummaryModel.DownloadPercentage):
                case nameof(WorkSummaryModel.IsWorkflowFileAvailable):
                    (_context as Activity)?.RunOnUiThread(() => 
                    { 
                        SetJobStatus(); 
                        SetStatusImage(); 
                    });
                    break;
            }
        }

        private void ItemView_Click(object sender, EventArgs e)
        {
            // The position is whatever the last Setup call stored.
            _adapter.ItemClicked(ItemPosition);
        }
    }
}
