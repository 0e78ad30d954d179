/*
 * Storage provider for streams on Android. Path requests first go through the base class's
 * external-access check, then are resolved by DroidPathProvider. Permission is judged by whether
 * the application context holds read-external-storage.
 */
using Android.App;
using Android.Content.PM;
using AndroidX.Core.Content;
using Cyriro.Mobile.Application.Support.Logging;

namespace Cyriro.Mobile.Components.StorageProvider.Droid
{
    public class DroidStreamStorageProvider : StreamStorageProvider
    {
        public DroidStreamStorageProvider(ILogger logger) : base(logger) { }

        /// <inheritdoc />
        public override string GetPath(bool externalStorage, string filename = null)
        {
            // The base-class check runs before the path is resolved.
            LogIfRequiredExternalAccessUngranted(externalStorage);
            return DroidPathProvider.GetPath(externalStorage, filename);
        }

        /// <inheritdoc />
        protected override bool IsExternalStoragePermissionGranted()
        {
            // Only the read permission is tested; write access plays no part.
            return ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.ReadExternalStorage) == Permission.Granted;
        }
    }
}
