// The Droid support parts on the stand-in device: storage paths under the app's folders, the log
// file, the rounded thumbnails of step assets, and the shared database connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using AndroidX.Core.Graphics.Drawable;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using Cyriro.Mobile.Application.Support.Logging.Droid;
using Cyriro.Mobile.Components.Data.Sqlite.Connection;
using Cyriro.Mobile.Components.Data.Sqlite.Droid.Connection;
using Cyriro.Mobile.Components.StorageProvider.Droid;
using Presentation.Droid.Bitmap;
using SQLite;
using WorkfloPlus.Tests.Doubles;
using Xunit;
using LogLevel = Cyriro.Mobile.Application.Support.Logging.LogLevel;

namespace WorkfloPlus.Tests.Droid
{
    public class DroidSupportTests
    {
        /// <summary>
        /// The root the app's storage paths are expected under, read from the ANDROID_APP_DATA
        /// environment variable.
        /// </summary>
        private static readonly string AppData = Environment.GetEnvironmentVariable("ANDROID_APP_DATA");

        [Fact]
        public void Storage_providers_use_the_app_folders_and_read_back_what_they_store()
        {
            var streams = new DroidStreamStorageProvider(new TestLogger());
            var strings = new DroidStringStorageProvider(new TestLogger());
            // As the asserts below show, true selects the external files folder and false the
            // internal files folder.
            var zipPath = streams.GetPath(true, "workflow.zip");
            var notePath = strings.GetPath(false, "note.txt");

            Assert.True(streams.Store(zipPath, new MemoryStream(new byte[] { 1, 2, 3 })));
            Assert.True(strings.Store(notePath, "remember"));

            // External paths are built on the first of the context's external files directories.
            Assert.Equal(Path.Combine(Application.Context.GetExternalFilesDirs(null)[0].Path, "workflow.zip"), zipPath);
            Assert.StartsWith(AppData, zipPath);
            Assert.Equal(Path.Combine(AppData, "files", "note.txt"), notePath);
            using (var stored = new MemoryStream())
            {
                streams.Retrieve(zipPath).CopyTo(stored);
                Assert.Equal(new byte[] { 1, 2, 3 }, stored.ToArray());
            }
            Assert.Equal("remember", strings.Retrieve(notePath));
        }

        [Fact]
        public void DroidLogger_writes_its_log_file()
        {
            using var folder = new TempFolder();
            var logger = new DroidLogger();
            try
            {
                // The log file is placed under the given folder. Its path is only read after a
                // message has been written.
                logger.Initialize(LogLevel.Debug, folder.Path);
                logger.Warn("Bluetooth scanner lost");

                var logFile = logger.GetLoggerPath();
                Assert.StartsWith(folder.Path, logFile);
                // FileShare.ReadWrite lets the test open the file while the logger still holds it
                // open for writing.
                using var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8);
                var text = reader.ReadToEnd();
                Assert.Contains("[Warn]", text);
                Assert.Contains("Bluetooth scanner lost", text);
            }
            finally
            {
                // Clears NLog's global configuration, so nothing keeps logging into this folder
                // after it is deleted.
                NLog.LogManager.Configuration = null;
            }
        }

        [Fact]
        public void An_image_asset_becomes_a_rounded_thumbnail_of_the_asked_size()
        {
            using var folder = new TempFolder();
            // Only the four PNG signature bytes are written. The asserts still expect a 160x120
            // bitmap from this path.
            File.WriteAllBytes(folder.File("asset.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47 });

            var bitmap = BitmapProvider.GetBitmapForImagePath(folder.File("asset.png"), 100, 100);
            // The thumbnail is expected at exactly the asked 100x100, whatever the source size,
            // with the 8f corner radius kept.
            var thumbnail = (RoundedBitmapDrawable)bitmap.GetRoundedThumbnail(100, 100, 8f);

            Assert.Equal((160, 120), (bitmap.Width, bitmap.Height));
            Assert.Equal((100, 100), (thumbnail.Bitmap.Width, thumbnail.Bitmap.Height));
            Assert.Equal(8f, thumbnail.CornerRadius);
        }

        [Fact]
        public async Task A_transaction_waits_for_a_write_of_another_thread_on_the_shared_async_connection()
        {
            // The app's database: every async call of the data store goes to one pooled connection.
            // The list insert (in a savepoint of its own) is held until the transaction is asked for.
            using var folder = new TempFolder();
            var provider = new DroidConnectionFactoryProvider();
            provider.SetStoragePath(folder.Path);
            var store = new SqliteDataStoreAsync(provider, new TestLogger());
            await store.CreateConnectionAsync();
            await store.CreateTableAsync<HeldRow>();

            // Started but not awaited. While sqlite-net binds the row it reads Value. That getter
            // blocks until the transaction task signals, then sleeps 300 ms, so the transaction is
            // asked for while the insert is still writing.
            var insert = store.InsertAllAsync(new List<HeldRow> { new HeldRow { Id = Guid.NewGuid() } });
            var transaction = Task.Run(() =>
            {
                HeldRow.TransactionAskedFor.Set();
                return store.RunInTransactionAsync(c => c.Insert(new HeldRow { Id = Guid.NewGuid() }));
            });
            // Both writes must complete, and the count of two rows then shows neither was lost.
            await Task.WhenAll(insert, transaction);

            Assert.Equal(2, (await store.ReadAsync<HeldRow>()).Count);
            await store.CloseConnectionAsync();
        }

        public class HeldRow
        {
            /// <summary>
            /// Static and never reset, so once set it stays set for the rest of the process.
            /// </summary>
            public static readonly ManualResetEventSlim TransactionAskedFor = new ManualResetEventSlim();

            [PrimaryKey]
            public Guid Id { get; set; }

            /// <summary>Read while the row is written: the first write waits here.</summary>
            public string Value
            {
                get
                {
                    // Only the first read after the signal sleeps; the counter lets later reads,
                    // such as the transaction's insert, return at once. If no signal comes within
                    // 5 seconds, Wait returns false and the counter is not touched.
                    if (TransactionAskedFor.Wait(5000) && Interlocked.Increment(ref _reads) == 1)
                        Thread.Sleep(300);
                    return "held";
                }
                // The setter ignores what it is given, so every row reads back as "held".
                set { }
            }

            /// <summary>
            /// Counts reads made after the signal. It is incremented with Interlocked because the
            /// two inserts run on different threads.
            /// </summary>
            private static int _reads;
        }
    }
}
