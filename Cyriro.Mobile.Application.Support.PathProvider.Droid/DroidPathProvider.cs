using System.IO;
using System.Linq;
using Android.App;
using Android.OS;
using Java.IO;

namespace Cyriro.Mobile.Application.Support.PathProvider.Droid
{
    /// <summary>
    /// It can get the path where is localted the application local data: default or External SD.
    /// </summary>
    public class DroidPathProvider: IPathProvider
    {
        /// <summary>
        /// Cached external root, filled once by the first external-storage call and reused by every
        /// later call, so the storage scan runs only once per instance.
        /// </summary>
        private string _externalPath;
        /// <summary>
        /// Gets the path where is located the application data.
        /// </summary>
        /// <returns>The data path.</returns>
        public string GetPath(bool externalStorage, string filename = null)
        {
            string result;
            if (externalStorage && string.IsNullOrEmpty (_externalPath)) {
                Java.IO.File[] installPaths = Android.App.Application.Context.GetExternalFilesDirs (null);
                // GetExternalFilesDirs may list no entries, so the cache can still be empty here
                // and falls back to ExternalStorageDirectory below.
                if (installPaths.Any()) {
                    //try one approach of android documentation
                    var sdPath = installPaths.FirstOrDefault(x => x != null && !Environment.InvokeIsExternalStorageEmulated(x)
                           && Environment.InvokeIsExternalStorageRemovable(x));
                    if (sdPath != null) {
                        _externalPath = sdPath.Path;
                    }
                    else {
                        //worst case : retrieve first sd card
                        _externalPath = installPaths.FirstOrDefault(x => x != null)?.Path;
                    }
                }
                if(string.IsNullOrEmpty(_externalPath)){
                    //worst case scenario
                    _externalPath = Environment.ExternalStorageDirectory.Path;
                }
            }

            // The internal FilesDir is read on every call and never cached.
            result = externalStorage ? _externalPath : Android.App.Application.Context.FilesDir.ToString();

            if (!string.IsNullOrWhiteSpace(filename)) {
                // A null, empty or whitespace file name returns the folder path unchanged.
                result = Path.Combine(result, filename);
            }
            return result;
        }

        public string GetRootPath(string fullPath)
        {
            string result = null;

            // Returns null when the path holds no "Android/", e.g. "/storage/sd/Android/data/x"
            // yields "/storage/sd/".
            int indexAndroid = fullPath.IndexOf("Android/");
            if (indexAndroid > -1)
            {
                result = fullPath.Substring(0, indexAndroid);
            }
            return result;
        }

    }
}
