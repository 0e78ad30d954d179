// Stand-in for Android.App.Job (JobScheduler, JobService, JobInfo) and Android.App.DownloadManager
// (Mono.Android). Scheduled jobs run their JobService on the main queue at once (periodic ones again
// every period) and stay pending until JobFinished; downloads are fetched with HttpClient into their
// destination file, then "android.intent.action.DOWNLOAD_COMPLETE" is broadcast with
// "extra_download_id". ANDROID_DOWNLOAD_BPS (bytes a second) slows downloads down, as on a slow network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Runtime;

namespace Android.App.Job
{
    public enum NetworkType { Any = 1 }

    public class JobInfo : Java.Lang.Object
    {
        internal JobInfo() { }
        public int Id { get; internal set; }
        public ComponentName Service { get; internal set; }
        public PersistableBundle Extras { get; internal set; } = new PersistableBundle();
        public bool IsPeriodic => IntervalMillis > 0;
        public long IntervalMillis { get; internal set; }
        public bool IsPersisted { get; internal set; }

        public class Builder : Java.Lang.Object
        {
            private readonly JobInfo _info = new JobInfo();

            public Builder(int jobId, ComponentName jobService) { _info.Id = jobId; _info.Service = jobService; }

            public Builder SetPersisted(bool isPersisted) { _info.IsPersisted = isPersisted; return this; }
            /// <summary>
            /// The deadline is dropped in this stub, and jobs run on the main queue as soon as they
            /// are scheduled; Android uses it as the latest time the job may wait.
            /// </summary>
            public Builder SetOverrideDeadline(long maxExecutionDelayMillis) => this;
            public Builder SetPeriodic(long intervalMillis) { _info.IntervalMillis = intervalMillis; return this; }
            /// <summary>
            /// The network requirement is dropped too, so jobs run with or without a network,
            /// whereas Android holds them until the required network is available.
            /// </summary>
            public Builder SetRequiredNetworkType(NetworkType networkType) => this;
            public Builder SetExtras(PersistableBundle extras) { _info.Extras = extras ?? new PersistableBundle(); return this; }
            public JobInfo Build() => _info;
        }
    }

    public class JobParameters : Java.Lang.Object
    {
        internal JobParameters(JobInfo info) { Info = info; }
        internal JobInfo Info { get; }
        public int JobId => Info.Id;
        public PersistableBundle Extras => Info.Extras;
    }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);
        public abstract bool OnStopJob(JobParameters @params);

        public void JobFinished(JobParameters @params, bool wantsReschedule) => JobScheduler.Instance.Finished(@params, wantsReschedule);
    }

    public class JobScheduler : Java.Lang.Object
    {
        public const int ResultSuccess = 1;
        public const int ResultFailure = 0;
        internal static readonly JobScheduler Instance = new JobScheduler();

        private readonly object _gate = new object();
        private readonly List<JobInfo> _pending = new List<JobInfo>();
        private readonly Dictionary<Type, JobService> _services = new Dictionary<Type, JobService>();
        private readonly Dictionary<JobInfo, JobParameters> _running = new Dictionary<JobInfo, JobParameters>();

        private JobScheduler() { }

        /// <summary>Jobs scheduled and not yet finished (running ones included).</summary>
        public IList<JobInfo> AllPendingJobs { get { lock (_gate) return _pending.ToList(); } }

        public int Schedule(JobInfo job)
        {
            if (job.Service?.Type == null || !typeof(JobService).IsAssignableFrom(job.Service.Type)) return ResultFailure;
            lock (_gate)
            {
                _pending.RemoveAll(j => j.Id == job.Id);
                _pending.Add(job);
            }
            MainLoop.Post(() => Run(job));
            return ResultSuccess;
        }

        public void Cancel(int jobId)
        {
            List<JobInfo> gone;
            lock (_gate) { gone = _pending.Where(j => j.Id == jobId).ToList(); _pending.RemoveAll(j => j.Id == jobId); }
            foreach (var j in gone) Stop(j);
        }

        public void CancelAll()
        {
            List<JobInfo> gone;
            lock (_gate) { gone = _pending.ToList(); _pending.Clear(); }
            foreach (var j in gone) Stop(j);
        }

        private void Stop(JobInfo job)
        {
            JobParameters p;
            lock (_gate) { if (!_running.TryGetValue(job, out p)) return; _running.Remove(job); }
            MainLoop.Post(() => Service(job)?.OnStopJob(p));
        }

        private JobService Service(JobInfo job)
        {
            lock (_gate)
            {
                if (!_services.TryGetValue(job.Service.Type, out var s))
                    _services[job.Service.Type] = s = (JobService)Activator.CreateInstance(job.Service.Type);
                return s;
            }
        }

        private void Run(JobInfo job)
        {
            JobParameters p;
            lock (_gate)
            {
                if (!_pending.Contains(job) || _running.ContainsKey(job)) return;
                _running[job] = p = new JobParameters(job);
            }
            Device.Debug($"job {job.Id} {job.Service.Type.Name}: start");
            bool more;
            try { more = Service(job).OnStartJob(p); }
            catch { Finished(p, false); throw; }
            if (!more) Finished(p, false);
        }

        internal void Finished(JobParameters p, bool reschedule)
        {
            var job = p.Info;
            lock (_gate)
            {
                if (!_running.TryGetValue(job, out var current) || current != p) return;
                _running.Remove(job);
                if (!job.IsPeriodic && !reschedule) _pending.Remove(job);
            }
            Device.Debug($"job {job.Id} {job.Service.Type.Name}: finished");
            // Periodic jobs run again after at least 60 seconds here, while Android enforces a
            // minimum period of 15 minutes. A reschedule request always waits a fixed 30 seconds,
            // without the growing backoff Android applies to repeated reschedules.
            if (job.IsPeriodic) MainLoop.Post(() => Run(job), Math.Max(job.IntervalMillis, 60000));
            else if (reschedule) MainLoop.Post(() => Run(job), 30000);
        }
    }
}

namespace Android.App
{
    [Flags]
    public enum DownloadStatus { Pending = 1, Running = 2, Paused = 4, Successful = 8, Failed = 16 }

    public enum DownloadError
    {
        Unknown = 1000, FileError = 1001, UnhandledHttpCode = 1002, HttpDataError = 1004, TooManyRedirects = 1005,
        InsufficientSpace = 1006, DeviceNotFound = 1007, CannotResume = 1008, FileAlreadyExists = 1009
    }

    public enum PausedReason { WaitingToRetry = 1, WaitingForNetwork = 2, QueuedForWifi = 3, Unknown = 4 }

    public enum DownloadVisibility { Hidden = 2 }

    public class DownloadManager : Java.Lang.Object
    {
        public const string ActionDownloadComplete = "android.intent.action.DOWNLOAD_COMPLETE";
        public const string ExtraDownloadId = "extra_download_id";
        public const string ColumnId = "_id";
        public const string ColumnUri = "uri";
        public const string ColumnLocalUri = "local_uri";
        public const string ColumnStatus = "status";
        public const string ColumnReason = "reason";
        public const string ColumnTotalSizeBytes = "total_size";
        public const string ColumnBytesDownloadedSoFar = "bytes_so_far";
        private static readonly string[] Columns = { ColumnId, ColumnUri, ColumnLocalUri, ColumnStatus, ColumnReason, ColumnTotalSizeBytes, ColumnBytesDownloadedSoFar };

        internal static readonly DownloadManager Instance = new DownloadManager();
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromMinutes(30) };
        private static readonly int Rate = int.TryParse(System.Environment.GetEnvironmentVariable("ANDROID_DOWNLOAD_BPS"), out var bps) ? bps : 0;
        private readonly object _gate = new object();
        private readonly List<Download> _downloads = new List<Download>();
        private long _nextId;

        private DownloadManager() { }

        private sealed class Download
        {
            public long Id;
            public string Url, File;
            public DownloadStatus Status = DownloadStatus.Pending;
            public int Reason;
            public long Total = -1, SoFar;
            public CancellationTokenSource Cancel = new CancellationTokenSource();
        }

        public long Enqueue(Request request)
        {
            var d = new Download { Url = request.Uri.ToString(), File = request.Destination ?? Path.Combine(Device.Folder("downloads"), Guid.NewGuid().ToString("N")) };
            lock (_gate) { d.Id = ++_nextId; _downloads.Add(d); }
            Task.Run(() => Fetch(d));
            return d.Id;
        }

        private async Task Fetch(Download d)
        {
            try
            {
                d.Status = DownloadStatus.Running;
                using (var msg = new HttpRequestMessage(HttpMethod.Get, d.Url))
                {
                    using (var resp = await Http.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, d.Cancel.Token))
                    {
                        if (!resp.IsSuccessStatusCode)
                        {
                            d.Reason = (int)resp.StatusCode;
                            d.Status = DownloadStatus.Failed;
                        }
                        else
                        {
                            d.Total = resp.Content.Headers.ContentLength ?? -1;
                            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(d.File)));
                            using (var src = await resp.Content.ReadAsStreamAsync())
                            using (var dst = File.Create(d.File))
                            {
                                // Throttling to ANDROID_DOWNLOAD_BPS has no Android counterpart.
                                // With Rate 20000, each read takes up to 2000 bytes and then waits
                                // 100 ms, which comes to about 20000 bytes a second.
                                var buf = new byte[Rate > 0 ? Math.Max(1, Rate / 10) : 81920];
                                int n;
                                while ((n = await src.ReadAsync(buf, 0, buf.Length, d.Cancel.Token)) > 0)
                                {
                                    await dst.WriteAsync(buf, 0, n, d.Cancel.Token);
                                    d.SoFar += n;
                                    if (Rate > 0) await Task.Delay(100, d.Cancel.Token);
                                }
                            }
                            if (d.Total < 0) d.Total = d.SoFar;
                            d.Status = DownloadStatus.Successful;
                        }
                    }
                }
            }
            catch (OperationCanceledException) when (d.Cancel.IsCancellationRequested)
            {
                return;
            }
            catch (Exception e)
            {
                Device.Debug($"download {d.Id} failed: {e.Message}");
                d.Reason = e is IOException ? (int)DownloadError.FileError : (int)DownloadError.HttpDataError;
                d.Status = DownloadStatus.Failed;
            }
            Device.Debug($"download {d.Id} {d.Status}: {d.Url} -> {d.File}");
            var done = new Intent(ActionDownloadComplete);
            done.PutExtra(ExtraDownloadId, d.Id);
            Device.SendBroadcast(done);
        }

        /// <summary>Removes the downloads and deletes their files; returns how many were removed.</summary>
        public int Remove(params long[] ids)
        {
            List<Download> gone;
            lock (_gate) { gone = _downloads.Where(d => ids.Contains(d.Id)).ToList(); _downloads.RemoveAll(gone.Contains); }
            foreach (var d in gone)
            {
                d.Cancel.Cancel();
                try { if (File.Exists(d.File)) File.Delete(d.File); } catch (IOException) { }
            }
            return gone.Count;
        }

        public ICursor InvokeQuery(Query query)
        {
            List<Download> found;
            lock (_gate)
                found = _downloads.Where(d => (query.Ids == null || query.Ids.Contains(d.Id)) && (query.Status == 0 || (query.Status & d.Status) != 0)).ToList();
            return new ListCursor(Columns, found.Select(d => new object[]
            {
                d.Id, d.Url, d.Status == DownloadStatus.Successful ? Android.Net.Uri.FromFile(new Java.IO.File(d.File)).ToString() : null,
                (int)d.Status, d.Reason, d.Total, d.SoFar
            }).ToList());
        }

        public class Request : Java.Lang.Object
        {

            public Request(Android.Net.Uri uri) { Uri = uri; }

            internal Android.Net.Uri Uri { get; }
            internal string Destination { get; private set; }

            /// <summary>
            /// These three request settings are dropped in this stub, so no notification is shown;
            /// on Android they control the notification, metered-network use and the Downloads app
            /// listing.
            /// </summary>
            public Request SetNotificationVisibility(DownloadVisibility visibility) => this;
            public Request SetAllowedOverMetered(bool allow) => this;
            public Request SetVisibleInDownloadsUi(bool isVisible) => this;

            /// <summary>The file goes to the app's external files folder (of dirType) under subPath.</summary>
            public Request SetDestinationInExternalFilesDir(Context context, string dirType, string subPath)
            {
                Destination = Path.Combine(context.GetExternalFilesDirs(dirType)[0].Path, subPath ?? Guid.NewGuid().ToString("N"));
                return this;
            }
        }

        public class Query : Java.Lang.Object
        {
            internal long[] Ids;
            internal DownloadStatus Status;
            public Query SetFilterById(params long[] ids) { Ids = ids; return this; }
            public Query SetFilterByStatus(DownloadStatus flags) { Status = flags; return this; }
        }
    }
}
