using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Cyriro.Mobile.Models.Job;

namespace Cyriro.Mobile.Models.WorkSummary
{
    /// <summary>
    /// One row of the job lists. Rows listen to PropertyChanged to refresh download and sync state.
    /// </summary>
    public class WorkSummaryModel : INotifyPropertyChanged
    {
        private string _title;
        private DateTime? _date;
        private JobInstanceStatus _status;
        private int _downloadPercentage;
        private bool _isDownloading;
        private bool _isSyncing;
        private bool _hasPendingSyncTasks;
        private bool _isWorkflowFileAvailable;
        private bool _isGroup;
        private bool _isOverdue;

        public event PropertyChangedEventHandler PropertyChanged;

        // Identify the row: the job and version it shows, and the job instance (null for a row
        // that stands for a job) and scheduled job it belongs to.
        public Guid JobId { get; set; }

        public Guid JobVersionId { get; set; }

        public Guid? JobInstanceId { get; set; }

        public string ScheduledJobId { get; set; }

        public string Title { get => _title; set => Set(ref _title, value); }

        public DateTime? Date { get => _date; set => Set(ref _date, value); }

        public JobInstanceStatus Status { get => _status; set => Set(ref _status, value); }

        public int DownloadPercentage { get => _downloadPercentage; set => Set(ref _downloadPercentage, value); }

        public bool IsDownloading { get => _isDownloading; set => Set(ref _isDownloading, value); }

        public bool IsSyncing { get => _isSyncing; set => Set(ref _isSyncing, value); }

        public bool HasPendingSyncTasks { get => _hasPendingSyncTasks; set => Set(ref _hasPendingSyncTasks, value); }

        public bool IsWorkflowFileAvailable { get => _isWorkflowFileAvailable; set => Set(ref _isWorkflowFileAvailable, value); }

        public bool IsGroup { get => _isGroup; set => Set(ref _isGroup, value); }

        public bool IsOverdue { get => _isOverdue; set => Set(ref _isOverdue, value); }

        // Raises PropertyChanged only when the value really changes.
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
