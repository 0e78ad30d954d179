/*
 * Covers the support components one at a time: event messenger subscriptions, key-value storage
 * with persisted keys, secure storage, zip extraction through the stream storage provider, SHA-256
 * hashing and JSON conversion. Storage keys carry distinct names so tests reading the same device
 * store do not see each other's values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.DataConversion.Json;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Components.Hashing;
using Cyriro.Mobile.Components.KeyValueStorage;
using Cyriro.Mobile.Components.SecureStorage;
using ICSharpCode.SharpZipLib.Zip;
using WorkfloPlus.Tests.Doubles;
using Xunit;

namespace WorkfloPlus.Tests.Support
{
    public class SupportLibraryTests
    {
        public class Sample
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void EventMessenger_delivers_to_subscribers_until_they_unsubscribe()
        {
            // The messenger keeps its subscriber lists in the dictionary passed in, one list per
            // message type.
            var messenger = new EventMessenger(new Dictionary<Type, IList>());
            var received = new List<string>();
            // Subscribe returns a handle whose Dispose removes that subscriber; only the first
            // handle is kept, since only it is unsubscribed.
            var first = messenger.Subscribe<string>(m => received.Add("first " + m));
            messenger.Subscribe<string>(m => received.Add("second " + m));
            // This subscriber never fires, because publishing a string reaches only string
            // subscribers.
            messenger.Subscribe<int>(m => received.Add("int"));

            messenger.Publish("one");
            first.Dispose();
            messenger.Publish("two");

            // "one" reaches both string subscribers in subscription order; after the first is
            // disposed, only the second gets "two".
            Assert.Equal(new[] { "first one", "second one", "second two" }, received);
        }

        [Fact]
        public void KeyValueStorage_round_trips_and_clears_only_what_is_not_persisted()
        {
            var storage = new KeyValueStorage(new JsonConverter());
            storage.SaveObject("kv-temp", new Sample { Name = "temp", Count = 1 });
            // persisted: true marks this key to survive ClearObjects.
            storage.SaveString("kv-kept", "kept", persisted: true);

            Assert.Equal(1, storage.ReadObject<Sample>("kv-temp").Count);
            // A new instance reads the map of kept keys back from the device's preferences.
            new KeyValueStorage(new JsonConverter()).ClearObjects();

            // Clearing through another instance still removes the temp key seen by this one, so
            // both share the same underlying storage.
            Assert.False(storage.ContainsKey("kv-temp"));
            Assert.Equal("kept", storage.ReadString("kv-kept"));
            // Reading a missing key throws WorkfloPlusException instead of returning null.
            Assert.Throws<WorkfloPlusException>(() => storage.ReadString("kv-temp"));
        }

        [Fact]
        public async Task SecureStorageComponent_saves_reads_and_removes_objects()
        {
            var storage = new SecureStorageComponent(new JsonConverter(), new TestLogger());
            await storage.SaveObject("secure-sample", new Sample { Name = "token", Count = 3 });

            Assert.Equal("token", (await storage.ReadObject<Sample>("secure-sample")).Name);
            Assert.True(storage.RemoveObject("secure-sample"));
            // After removal, reading the key gives null rather than throwing, unlike
            // KeyValueStorage.
            Assert.Null(await storage.ReadObject<Sample>("secure-sample"));
        }

        /// <summary>
        /// Writes one zip entry per name. Names ending in "/" are folder entries and get no
        /// content; the others hold "content of " plus their name, which the test reads back.
        /// </summary>
        private static void WriteZip(string path, params string[] entryNames)
        {
            using var zip = new ZipOutputStream(File.Create(path));
            foreach (var name in entryNames)
            {
                zip.PutNextEntry(new ZipEntry(name));
                if (!name.EndsWith("/"))
                {
                    var bytes = Encoding.UTF8.GetBytes("content of " + name);
                    zip.Write(bytes, 0, bytes.Length);
                }
                zip.CloseEntry();
            }
        }

        [Fact]
        public void StreamStorageProvider_flattens_zip_entries_and_a_folder_entry_aborts()
        {
            using var folder = new TempFolder();
            var provider = new TestStreamStorageProvider(new TestPathProvider(folder.Path), new TestLogger());
            WriteZip(folder.File("files.zip"), "procedure.kpc", "media/photo.txt");
            WriteZip(folder.File("folders.zip"), "media/", "media/photo.txt");

            // "media/photo.txt" lands as out/photo.txt: the provider drops each entry's folder
            // path.
            Assert.True(provider.DecompressFileToFolder(folder.File("files.zip"), folder.File("out"), CancellationToken.None));
            Assert.Equal("content of media/photo.txt", File.ReadAllText(Path.Combine(folder.File("out"), "photo.txt")));
            Assert.True(provider.CheckFileExists(Path.Combine(folder.File("out"), "procedure.kpc")));

            // An archive holding a folder entry makes extraction return false rather than throw.
            Assert.False(provider.DecompressFileToFolder(folder.File("folders.zip"), folder.File("out2"), CancellationToken.None));
        }

        [Fact]
        public void HashProvider_gives_the_same_sha256_for_a_stream_and_its_bytes()
        {
            var bytes = Encoding.UTF8.GetBytes("abc");
            var provider = new HashProvider();
            var fromBytes = provider.GenerateSha256Hash(bytes);

            // The stream and byte-array overloads must produce the same hash string.
            Assert.Equal(fromBytes, provider.GenerateSha256Hash(new MemoryStream(bytes)));
            // The check ignores case, so the hash may be written in either hex case.
            Assert.Contains("ba7816bf", fromBytes, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void JsonConverter_round_trips_and_refuses_empty_content()
        {
            var converter = new JsonConverter();
            var back = converter.Deserialize<Sample>(converter.Serialize(new Sample { Name = "n", Count = 2 }));

            Assert.Equal(2, back.Count);
            // Empty content cannot be deserialized; ThrowsAny accepts whatever exception the
            // converter raises.
            Assert.ThrowsAny<Exception>(() => converter.Deserialize<Sample>(""));
        }
    }
}
