/*
 * Resolves the app's storage directory and can join a file name onto it. Internal storage comes
 * from the application context's files directory. External storage is looked up once and kept in a
 * static field. The lookup prefers a removable, non-emulated volume among the app's external files
 * directories, then the first of them, then the shared external storage root.
 */
using Android.App;
using Android.OS;
using Java.IO;
using System;
using System.IO;
using System.Linq;

namespace Cyriro.Mobile.Components.StorageProvider.Droid
{
    internal static class DroidPathProvider
    {
        /// <summary>
        /// Cached external path
        /// </summary>
        private static string _externalPath;

        /// <summary>
        /// Gets the internal or external storage path
        /// </summary>
        internal static string GetPath(bool externalStorage, string filename = null)
        {
            // The lookup runs only while the cache is empty, so later external calls reuse the
            // first path found.
            if (externalStorage && string.IsNullOrEmpty(_externalPath))
            {
                var context = Android.App.Application.Context;

                var dirs = context.GetExternalFilesDirs(null);
                if (dirs.Any())
                {
                    //attempt to find removable drive
                    var sdCard = dirs.FirstOrDefault(x => x != null && !Android.OS.Environment.InvokeIsExternalStorageEmulated(x) && Android.OS.Environment.InvokeIsExternalStorageRemovable(x));
                    if (sdCard != null)
                        _externalPath = sdCard.Path;
                    else //otherwise fallback to first drive
                        _externalPath = dirs.First().Path;
                }

                // Reached when no directories came back or the chosen one had an empty path.
                if (string.IsNullOrEmpty(_externalPath))
                {
                    _externalPath = Android.OS.Environment.ExternalStorageDirectory.Path;
                }
            }

            string path;

            if (externalStorage)
            {
                path = _externalPath;
            }
            else
            {
                path = Android.App.Application.Context.FilesDir.ToString();
            }

            // A null, empty or whitespace file name returns the bare directory. For example,
            // internal storage with "a.txt" gives the files directory plus "/a.txt".
            if (!string.IsNullOrWhiteSpace(filename))
            {
                path = Path.Combine(path, filename);
            }

            return path;
        }
    }
}
