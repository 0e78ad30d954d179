/*
 * Gives a test its own uniquely named directory under the system temp path. The constructor
 * creates it, File joins names inside it, and Dispose deletes it recursively while ignoring IO
 * errors.
 */
using System;
using System.IO;

namespace WorkfloPlus.Tests.Doubles
{
    public sealed class TempFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "wfp-tests-" + Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
