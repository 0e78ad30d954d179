/*
 * Opens local files and web URLs in other installed Android apps through view intents. A file path
 * becomes a FileProvider content URI typed by its extension, and CanOpen checks that some app
 * resolves the same intent Open starts.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Webkit;
using Cyriro.Mobile.Components.FileViewer;
using Java.IO;
using Path = System.IO.Path;
using Uri = Android.Net.Uri;

namespace Cyriro.Mobile.Components.FileViewer.Droid
{
    public class DroidFileViewer : IFileViewerComponent
    {
        public bool CanOpen(string filePath)
        {
            var androidContext = Android.App.Application.Context;
            // A missing file makes the helper throw FileNotFoundException, so this throws instead
            // of returning false.
            var intent = CreateFileViewerIntent(filePath);

            // check to see if any of the installed apps support this intent
            if (intent.ResolveActivity(androidContext.PackageManager) == null)
                return false;
            
            return true;
        }

        public void Open(string filePath)
        {
            var androidContext = Android.App.Application.Context;
            var intent = CreateFileViewerIntent(filePath);

            // Starting from the application context rather than an Activity needs the NewTask flag
            // the helper sets.
            androidContext.StartActivity(intent);
        }

        public void OpenUrl(string url)
        {
            var intent = new Intent(Intent.ActionView, Uri.Parse(url));
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
            Android.App.Application.Context.StartActivity(intent);
        }

        private Intent CreateFileViewerIntent(string filePath)
        {
            var file = new File(filePath);
            if (!file.Exists())
            {
                throw new System.IO.FileNotFoundException("Unable to find file.", filePath);
            }
            
            file.SetReadable(true);

            var extension = Path.GetExtension(filePath);
            // MimeTypeMap takes the extension without its dot, so ".pdf" is looked up as "pdf".
            var mime = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension.TrimStart('.'));

            var uri = Uri.Parse(filePath);
            // The authority is the package name plus ".provider" and must match a FileProvider
            // registered under that name.
            uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context, Android.App.Application.Context.ApplicationContext.PackageName + ".provider", file);
            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(uri, mime);
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.NewDocument | ActivityFlags.GrantReadUriPermission);

            return intent;
        }
    }
}
