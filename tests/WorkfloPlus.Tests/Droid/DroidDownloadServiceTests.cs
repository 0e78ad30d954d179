// DroidDownloadService over the real DownloaderComponent on the stand-in's DownloadManager, with its
// task rows in a real SQLite repository: files come from a local HTTP listener.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Components.Data.Sqlite.Connection;
using Cyriro.Mobile.Components.Data.Sqlite.Droid.Connection;
using Cyriro.Mobile.Components.Downloader;
using Cyriro.Mobile.Components.Downloader.Droid;
using Cyriro.Mobile.Components.StorageProvider.Droid;
using Services.Support.Download.Droid;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.Repositories.TableModels;
using WorkfloPlus.Core.Services.Support;
using WorkfloPlus.Core.WebApi.Collections.DataContracts;
using WorkfloPlus.Tests.Doubles;
using Xunit;
using Timer = WorkfloPlus.Core.Controllers.Support.Timer;

namespace WorkfloPlus.Tests.Droid
{
    /// <summary>
    /// Belongs to the SQLite xunit collection, so it never runs in parallel with other tests of
    /// that collection.
    /// </summary>
    [Collection("SQLite")]
    public sealed class DroidDownloadServiceTests : IDisposable
    {
        /// <summary>
        /// Every served file is built from this body. parts.csv sends it whole, and slow.csv sends
        /// it as the first half of a declared double length.
        /// </summary>
        private const string Csv = "Code,Site\nP1,North\n";
        private readonly TempFolder _folder = new TempFolder();
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _baseUrl;
        /// <summary>
        /// Completed by Dispose so that a slow.csv handler waiting on it can finish.
        /// </summary>
        private readonly TaskCompletionSource<bool> _release = new TaskCompletionSource<bool>();
        /// <summary>
        /// Filled on whatever thread the messenger publishes on, so it is only read or written
        /// under a lock on the list.
        /// </summary>
        private readonly List<CollectionDownloadProgressMessage> _messages = new List<CollectionDownloadProgressMessage>();
        /// <summary>
        /// The service and WaitForAsync share this one downloader, so the polling sees the same
        /// download ids the service queued.
        /// </summary>
        private readonly IDroidDownloaderComponent _downloader = new DownloaderComponent();
        private readonly DroidStreamStorageProvider _storage;
        private DownloadTaskRepository _repository;
        private DroidDownloadService _service;

        public DroidDownloadServiceTests()
        {
            // Binding port 0 makes the OS pick a free loopback port. It is read and released so
            // the HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _baseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(_baseUrl);
            _listener.Start();
            // Serving runs in the background for the whole test. The discard lets the constructor
            // return without waiting on it.
            _ = Task.Run(ServeAsync);
            _storage = new DroidStreamStorageProvider(new TestLogger());
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose closes the listener, and returning here ends
                // the loop.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                // Each request runs on its own task, so a held slow.csv response does not block
                // later requests.
                _ = Task.Run(async () =>
                {
                    var response = context.Response;
                    try
                    {
                        var body = System.Text.Encoding.UTF8.GetBytes(Csv);
                        switch (context.Request.Url.AbsolutePath)
                        {
                            case "/parts.csv":
                                response.ContentLength64 = body.Length;
                                await response.OutputStream.WriteAsync(body);
                                break;
                            case "/slow.csv":
                                // Half the file, then nothing until the test ends.
                                response.ContentLength64 = body.Length * 2;
                                await response.OutputStream.WriteAsync(body);
                                await response.OutputStream.FlushAsync();
                                // Waits until the test is disposed or 20 seconds pass, whichever
                                // comes first. Until then the download stays part way through.
                                await Task.WhenAny(_release.Task, Task.Delay(20000));
                                break;
                            default:
                                response.StatusCode = 404;
                                break;
                        }
                        response.Close();
                    }
                    catch (Exception) { response.Abort(); }
                });
            }
        }

        /// <summary>
        /// Builds the service over a real SQLite store in the test's folder. Both the async and
        /// sync stores open their connections before the task table is created. Each test must call
        /// this before using _service or _repository.
        /// </summary>
        private async Task StartServiceAsync()
        {
            var logger = new TestLogger();
            var connections = new DroidConnectionFactoryProvider();
            connections.SetStoragePath(_folder.Path);
            var dataStoreAsync = new SqliteDataStoreAsync(connections, logger);
            var dataStore = new SqliteDataStore(connections, logger);
            await dataStoreAsync.CreateConnectionAsync();
            dataStore.CreateConnection();
            await dataStoreAsync.CreateTableAsync<DownloadTaskTableModel>();
            _repository = new DownloadTaskRepository(dataStoreAsync, dataStore, AutoMapperConfig.CreateConfig().CreateMapper());
            var messenger = new EventMessenger(new Dictionary<Type, IList>());
            // Records every progress message so tests can check the order of statuses the service
            // reported.
            messenger.Subscribe<CollectionDownloadProgressMessage>(m => { lock (_messages) _messages.Add(m); });
            // Collections are fetched from their own url, so no workflow files api is asked.
            _service = new DroidDownloadService(_downloader, logger, _repository, new Timer(),
                new WorkfloPlus.Core.WebApi.WorkflowFiles.WorkflowFileMessaging(messenger), null, new FileWrapper(), _storage, messenger);
        }

        private async Task<long> QueueAsync(string collectionId, string file)
        {
            return await _service.QueueCollectionDownloadAsync(
                new CollectionModel { CollectionId = collectionId, CsvDownloadUrl = _baseUrl + file }, CancellationToken.None);
        }

        /// <summary>
        /// Polls every 50 ms, up to 200 times (about 10 seconds), until the single state for the id
        /// matches. While no state exists yet, the poll just continues.
        /// </summary>
        private async Task<DownloadResult> WaitForAsync(long downloadId, Func<DownloadResult, bool> state)
        {
            for (var i = 0; i < 200; i++)
            {
                var result = _downloader.GetDownloadStateById(downloadId).SingleOrDefault();
                if (result != null && state(result)) return result;
                await Task.Delay(50);
            }

            throw new TimeoutException($"Download {downloadId} did not reach the state");
        }

        /// <summary>
        /// A copy of the statuses so far, taken under the same lock the subscriber uses, so later
        /// messages do not change it.
        /// </summary>
        private FileDownloadStatus[] Statuses()
        {
            lock (_messages) return _messages.Select(m => m.DownloadStatus).ToArray();
        }

        [Fact]
        public async Task A_finished_download_is_moved_into_storage_and_its_task_removed()
        {
            await StartServiceAsync();
            var collectionId = Guid.NewGuid().ToString();

            var downloadId = await QueueAsync(collectionId, "parts.csv");
            Assert.True(await _service.IsCollectionDownloadingAsync(collectionId));
            await WaitForAsync(downloadId, d => d.Status == DownloadResultStatus.Successful);
            // Success alone leaves the file and task in place. This call is what moves the
            // finished file into storage and clears the task.
            await _service.UpdateAllDownloadTaskStatesAsync();

            // The stored file is named by the collection id alone, with no extension.
            Assert.Equal(Csv, File.ReadAllText(_storage.GetPath(true, collectionId)));
            Assert.Empty(_downloader.GetDownloadStateById(downloadId));
            Assert.Null(await _repository.GetDownloadByDownloadIdAsync(downloadId));
            Assert.False(await _service.IsCollectionDownloadingAsync(collectionId));
            Assert.Equal(new[] { FileDownloadStatus.InProgress, FileDownloadStatus.Finished }, Statuses());
        }

        [Fact]
        public async Task A_cancelled_download_is_removed_with_its_partial_file()
        {
            await StartServiceAsync();
            var collectionId = Guid.NewGuid().ToString();
            var downloadId = await QueueAsync(collectionId, "slow.csv");
            // Waiting for some bytes ensures slow.csv's first half has arrived, so the cancel
            // happens mid-download.
            var running = await WaitForAsync(downloadId, d => d.Status == DownloadResultStatus.Running && d.BytesDownloaded > 0);

            await _service.CancelDownloadAsync(downloadId, CancellationToken.None);

            // slow.csv declares twice the 19-byte body, so 19 of 38 bytes gives 50.
            Assert.Equal(50, running.PercentDownloaded);
            Assert.Empty(_downloader.GetDownloadStateById(downloadId));
            Assert.Null(await _repository.GetDownloadByDownloadIdAsync(downloadId));
            // While running, the partial file sits under the collection id plus .download. The
            // cancel removes it.
            Assert.False(File.Exists(_storage.GetPath(true, collectionId + ".download")));
            Assert.False(await _service.IsCollectionDownloadingAsync(collectionId));
            Assert.Equal(FileDownloadStatus.Cancelled, Statuses().Last());
        }

        [Fact]
        public async Task A_failed_download_is_cancelled_and_stores_nothing()
        {
            await StartServiceAsync();
            var collectionId = Guid.NewGuid().ToString();
            // missing.csv falls to the listener's default branch, so the download fails with HTTP
            // status 404.
            var downloadId = await QueueAsync(collectionId, "missing.csv");
            var failed = await WaitForAsync(downloadId, d => d.Status == DownloadResultStatus.Failed);

            // Runs the completion handling for the failed id, which cancels it instead of moving
            // anything into storage.
            await _service.OnDownloadCompleteAsync(downloadId);

            Assert.Equal("404", failed.ErrorDescription);
            Assert.Empty(_downloader.GetDownloadStateById(downloadId));
            Assert.Null(await _repository.GetDownloadByDownloadIdAsync(downloadId));
            Assert.False(File.Exists(_storage.GetPath(true, collectionId)));
            Assert.Equal(FileDownloadStatus.Cancelled, Statuses().Last());
        }

        /// <summary>
        /// Releases any held slow.csv response before closing the listener, then deletes the folder
        /// holding the database files.
        /// </summary>
        public void Dispose()
        {
            _release.TrySetResult(true);
            _listener.Close();
            _folder.Dispose();
        }
    }
}
