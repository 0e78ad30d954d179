/*
 * Test doubles for the platform services the core resolves. They include an HTTP connection that
 * hands requests to an in-process server function, a sync queue and device components that record
 * calls instead of acting, and storage providers rooted in a test folder. A clock and a timer are
 * driven by the test, two controllers have their screen navigation removed, and a proxy answers
 * any interface with default values. Recording doubles expose plain lists that tests assert on
 * after exercising the core.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Cyriro.Mobile.Application.Support.DateTimeProvider;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.PathProvider;
using Cyriro.Mobile.Components.Bluetooth;
using Cyriro.Mobile.Components.Downloader;
using Cyriro.Mobile.Components.FileViewer;
using Cyriro.Mobile.Components.Http.Connection;
using Cyriro.Mobile.Components.LocationProvider;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Components.TextToSpeech;
using Cyriro.Mobile.Models.Download;
using Cyriro.Mobile.Services.Support.Sync;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.WebApi.Collections.DataContracts;

namespace WorkfloPlus.Tests.Doubles
{
    /// <summary>
    /// The HTTP transport: a real HttpClient whose handler is the given server function. Like the
    /// app's HttpConnection it maps transport faults and disposes each request it sends.
    /// </summary>
    public class FakeHttpConnection : IHttpConnection
    {
        /// <summary>
        /// One client per connection whose handler calls the server function directly; no network
        /// is involved.
        /// </summary>
        private readonly HttpClient _client;

        public FakeHttpConnection(Func<HttpRequestMessage, HttpResponseMessage> server)
        {
            _client = new HttpClient(new Handler(server));
        }

        public async Task<HttpResponseMessage> ExecuteRequestAsync(HttpRequestMessage httpRequestMessage, CancellationToken cancellationToken,
            HttpCompletionOption httpCompletionOption = HttpCompletionOption.ResponseContentRead)
        {
            try
            {
                // Exceptions other than HttpRequestException, including cancellation, propagate
                // unchanged.
                return await _client.SendAsync(httpRequestMessage, httpCompletionOption, cancellationToken);
            }
            catch (HttpRequestException e)
            {
                // Transport failures reach callers as HttpConnectionException, with the original
                // as the inner exception.
                throw new HttpConnectionException("Error while executing HTTP request", e);
            }
            finally
            {
                // The request is disposed whether the send succeeded or threw, so callers must not
                // reuse it after the call.
                httpRequestMessage.Dispose();
            }
        }

        private class Handler : HttpMessageHandler
        {
            private readonly Func<HttpRequestMessage, HttpResponseMessage> _server;
            public Handler(Func<HttpRequestMessage, HttpResponseMessage> server) { _server = server; }
            /// <summary>
            /// The server function runs synchronously on the calling thread, and its response is
            /// wrapped in an already completed task.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
                => Task.FromResult(_server(request));
        }
    }

    /// <summary>The platform's job queue: records what was queued; a queued service stays pending until dequeued.</summary>
    public class RecordingSyncQueue : IPlatformSyncQueue
    {
        /// <summary>
        /// Every queue request in order, including retries and the DequeueAll marker; the list is
        /// also the lock guarding both collections.
        /// </summary>
        public List<string> Queued { get; } = new List<string>();
        /// <summary>
        /// Names still pending; queueing the same name twice keeps one entry, and the dequeue calls
        /// remove it.
        /// </summary>
        private readonly HashSet<string> _pending = new HashSet<string>();

        private string Queue(string name)
        {
            lock (Queued)
            {
                Queued.Add(name);
                _pending.Add(name);
                // The returned id is the log's length after adding, for example "1" for the first
                // item, so ids are unique within one queue.
                return Queued.Count.ToString();
            }
        }

        private bool Pending(string name) { lock (Queued) return _pending.Contains(name); }

        public void QueueRefreshUserDataSyncTask() => Queue("RefreshUserData");
        public Task<string> QueueJobInstanceUploadSyncQueueServiceAsync() => Task.FromResult(Queue("JobInstanceUpload"));
        /// <summary>
        /// Retry requests are logged under their own names and never mark the main service as
        /// pending.
        /// </summary>
        public void QueueJobInstanceUploadSyncQueueRetryService() => Queue("JobInstanceUploadRetry");
        public bool IsJobInstanceUploadSyncQueueServicePendingOrActive() => Pending("JobInstanceUpload");
        public Task<string> QueueResourceUploadSyncQueueServiceAsync() => Task.FromResult(Queue("ResourceUpload"));
        public void QueueResourceUploadSyncQueueRetryService() => Queue("ResourceUploadRetry");
        public bool IsResourceUploadSyncQueueServicePendingOrActive() => Pending("ResourceUpload");
        public Task<string> QueueDataUploadSyncQueueServiceAsync() => Task.FromResult(Queue("DataUpload"));
        public void QueueDataUploadSyncQueueRetryService() => Queue("DataUploadRetry");
        public bool IsDataUploadSyncQueueServicePendingOrActive() => Pending("DataUpload");
        /// <summary>
        /// Clears every pending name and logs the call; the per-kind dequeues below are not logged.
        /// </summary>
        public void DequeueAllTasks() { lock (Queued) { _pending.Clear(); Queued.Add("DequeueAll"); } }
        public void DequeueAllJobTasks() { lock (Queued) _pending.Remove("JobInstanceUpload"); }
        public void DequeueAllResourceTasks() { lock (Queued) _pending.Remove("ResourceUpload"); }
    }

    /// <summary>The device's folders: external and internal storage under one test folder.</summary>
    public class TestPathProvider : IPathProvider
    {
        private readonly string _root;
        public TestPathProvider(string root) { _root = root; }

        public string GetPath(bool externalStorage, string filename = null)
        {
            // Both storage kinds live in sibling folders under the root, created on each call; a
            // null or empty filename returns the folder itself.
            var folder = Path.Combine(_root, externalStorage ? "external" : "internal");
            Directory.CreateDirectory(folder);
            return string.IsNullOrEmpty(filename) ? folder : Path.Combine(folder, filename);
        }
    }

    /// <summary>
    /// Points the stream storage base class at the test folders and reports external storage
    /// permission as granted.
    /// </summary>
    public class TestStreamStorageProvider : StreamStorageProvider
    {
        private readonly IPathProvider _paths;
        public TestStreamStorageProvider(IPathProvider paths, ILogger logger) : base(logger) { _paths = paths; }
        public override string GetPath(bool externalStorage, string filename = null) => _paths.GetPath(externalStorage, filename);
        protected override bool IsExternalStoragePermissionGranted() => true;
    }

    /// <summary>
    /// The same routing and permission answer for the string storage base class.
    /// </summary>
    public class TestStringStorageProvider : StringStorageProvider
    {
        private readonly IPathProvider _paths;
        public TestStringStorageProvider(IPathProvider paths, ILogger logger) : base(logger) { _paths = paths; }
        public override string GetPath(bool externalStorage, string filename = null) => _paths.GetPath(externalStorage, filename);
        protected override bool IsExternalStoragePermissionGranted() => true;
    }

    /// <summary>The device clock; tests move it on.</summary>
    public class TestClock : IDateTimeProvider
    {
        /// <summary>
        /// Offset added to the real clock, so time keeps moving during a test and Advance jumps UTC
        /// and local readings forward together.
        /// </summary>
        private TimeSpan _offset;
        public void Advance(TimeSpan by) => _offset += by;
        public DateTime GetCurrentDateTime() => DateTime.UtcNow + _offset;
        public DateTime GetCurrentLocalDateTime() => DateTime.Now + _offset;
    }

    /// <summary>A timer that fires only when the test ticks it.</summary>
    public class ManualTimer : WorkfloPlus.Core.Controllers.Support.ITimer
    {
        public event ElapsedEventHandler Elapsed;
        public double Interval { get; set; }
        public bool AutoReset { get; set; }
        public bool Enabled { get; set; }
        public void Start() => Enabled = true;
        public void Stop() => Enabled = false;
        /// <summary>
        /// Raises Elapsed regardless of Enabled, Interval or AutoReset, passing null event
        /// arguments.
        /// </summary>
        public void Tick() => Elapsed?.Invoke(this, null);
        public void Dispose() => Enabled = false;
    }

    /// <summary>The device's location: no fix unless a test gives one.</summary>
    public class TestLocationProvider : ILocationProvider
    {
        /// <summary>
        /// Stays null until a test sets it; Updating only records whether updates were started.
        /// </summary>
        public Location Location { get; set; }
        public bool Updating { get; private set; }
        public void StartLocationUpdates() => Updating = true;
        public void StopLocationUpdates() => Updating = false;
    }

    /// <summary>The platform's download manager and download service: records what was asked.</summary>
    public class RecordingDownloads : IDownloaderComponent, IDownloadService
    {
        public List<string> Requests { get; } = new List<string>();

        /// <summary>
        /// The returned id is the log's length after adding; removes also add entries, so ids are
        /// unique but not consecutive.
        /// </summary>
        public long QueueDownload(string url, string destinationPath = "") { Requests.Add("queue " + url); return Requests.Count; }
        public bool RemoveDownloadsById(params long[] downloadIds) { Requests.Add("remove"); return true; }
        public void RemoveAllDownloadsFromQueue() => Requests.Add("remove all");
        public IEnumerable<DownloadResult> GetDownloadStateById(params long[] downloadIds) => new DownloadResult[0];

        public Task<long> QueueDownloadAsync(DownloadTaskType downloadTaskType, Guid jobId, Guid versionId, CancellationToken cancellationToken)
            => Task.FromResult(QueueDownload($"{downloadTaskType} {jobId} {versionId}"));
        public Task<long> QueueCollectionDownloadAsync(CollectionModel collectionModel, CancellationToken cancellationToken)
            => Task.FromResult(QueueDownload("collection"));
        public Task<bool> CancelJobDownloadsAsync(Guid jobId, Guid jobVersionId, CancellationToken cancellationToken = default)
            => Task.FromResult(RemoveDownloadsById());
        /// <summary>
        /// Nothing is ever reported as downloading.
        /// </summary>
        public Task<bool> IsDownloadingAsync(Guid jobId, Guid jobVersionId) => Task.FromResult(false);
        public Task<bool> IsCollectionDownloadingAsync(string collectionId) => Task.FromResult(false);
    }

    /// <summary>The device's Bluetooth: switched off, nothing paired.</summary>
    public class TestBluetooth : IBluetoothComponent
    {
        /// <summary>
        /// IsEnabled starts false and can be set by a test; the device list is always empty.
        /// </summary>
        public bool IsEnabled { get; set; }
        public IList<BluetoothDevice> GetBluetoothDevices() => new List<BluetoothDevice>();
    }

    /// <summary>The device's file viewer: records what was opened.</summary>
    public class RecordingFileViewer : IFileViewerComponent
    {
        public List<string> Opened { get; } = new List<string>();
        /// <summary>
        /// A path counts as openable only if the file exists on disk, while Open itself records the
        /// path without checking.
        /// </summary>
        public bool CanOpen(string filePath) => File.Exists(filePath);
        public void Open(string filePath) => Opened.Add(filePath);
        public void OpenUrl(string url) => Opened.Add(url);
    }

    /// <summary>The device's speech: records what was said.</summary>
    public class RecordingSpeech : ITextToSpeechProvider
    {
        public List<string> Spoken { get; } = new List<string>();
        public void Speak(string text, bool addToQueue) => Spoken.Add(text);
        /// <summary>
        /// Stop is logged as a marker in the same list, so tests can see where it fell among the
        /// spoken texts.
        /// </summary>
        public void Stop() => Spoken.Add("(stop)");
    }

    /// <summary>The app's logout controller without the move to the login screen.</summary>
    public class TestLogoutController : BaseLogoutController
    {
        public int Logouts { get; private set; }

        public TestLogoutController(ILoginService loginService, IRepositoryInitializerService repositoryInitializerService)
            : base(loginService, repositoryInitializerService)
        {
        }

        public override Task<bool> LogoutAsync()
        {
            // The count rises before the base logout runs, so it includes attempts that fail.
            Logouts++;
            return base.LogoutAsync();
        }
    }

    /// <summary>The app's sign-in-again controller without the move to the sign-in screen.</summary>
    public class TestReauthenticationController : BaseReauthenticationController
    {
        public TestReauthenticationController(IReauthenticationService reauthenticationService, IEventMessenger eventMessenger,
            ILogger logger, ILoginService loginService, IRepositoryInitializerService repositoryInitializerService)
            : base(reauthenticationService, eventMessenger, logger, loginService, repositoryInitializerService)
        {
        }

        /// <summary>
        /// Does nothing; the base class wiring from the constructor is kept.
        /// </summary>
        public override void Reauthenticate()
        {
        }
    }

    /// <summary>A platform part the test does not use: every call does nothing and returns a default (a finished task for async calls).</summary>
    public class Inert : DispatchProxy
    {
        /// <summary>
        /// DispatchProxy builds proxies only for interfaces, so T must be an interface.
        /// </summary>
        public static T Of<T>() => Create<T, Inert>();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            // The result is a completed Task, a completed Task<T> holding T's default, or the
            // plain default for any other return type.
            var type = method.ReturnType;
            if (type == typeof(Task))
                return Task.CompletedTask;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GetGenericArguments()[0])
                    .Invoke(null, new[] { Default(type.GetGenericArguments()[0]) });
            return Default(type);
        }

        /// <summary>
        /// Reflection treats void as a value type, so it is excluded before Activator is used;
        /// reference types and void get null, and value types get their default instance.
        /// </summary>
        private static object Default(Type type) => type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}
