using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The app data folder and App.Container are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WorkfloPlus.Tests.Doubles
{
    internal static class TestRun
    {
        /// <summary>The stand-in device keeps its app data in a folder of this test run.</summary>
        [ModuleInitializer]
        internal static void Start()
        {
            var folder = Path.Combine(Path.GetTempPath(), "wfp-app-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("ANDROID_APP_DATA", folder);
        }
    }
}
