/*
 * Packs the arguments for opening AnnotationActivity into an Intent and reads them back, with one
 * private key constant per value so the writer and the readers agree. Each value is a top-level
 * string extra, and each extractor returns its value as stored, without checking it.
 */
using System;
using Android.Content;

namespace WorkfloPlus.Droid.Activities.Navigation
{
    public static class AnnotationNavigation
    {
        private const string BundleAnnotationPath = "AnnotationPath";
        private const string BundleAnnotationFilename = "AnnotationFilename";
        private const string BundleAnnotationId = "AnnotationId";
        private const string BundleAnnotationFolder = "AnnotationFolder";
        
        /// <summary>
        /// The Guid is stored in its ToString form, so ExtractResourceIdFromNavigationIntent
        /// returns a string that the receiver has to parse itself.
        /// </summary>
        public static Intent CreateNavigationIntent(Context packageContext, string path, string originalFilename, Guid resourceId, string resourceFolder)
        {
            var intent = new Intent(packageContext, typeof(AnnotationActivity));
            
            intent.PutExtra(BundleAnnotationPath, path);
            intent.PutExtra(BundleAnnotationFilename, originalFilename);
            intent.PutExtra(BundleAnnotationId, resourceId.ToString());
            intent.PutExtra(BundleAnnotationFolder, resourceFolder);

            return intent;
        }

        public static string ExtractPathFromNavigationIntent(Intent intent)
        {
            // Returns null when the extra is absent.
            return intent.GetStringExtra(BundleAnnotationPath);
        }

        public static string ExtractFilenameFromNavigationIntent(Intent intent)
        {
            return intent.GetStringExtra(BundleAnnotationFilename);
        }

        public static string ExtractResourceIdFromNavigationIntent(Intent intent)
        {
            return intent.GetStringExtra(BundleAnnotationId);
        }

        public static string ExtractResourceFolderFromNavigationIntent(Intent intent)
        {
            return intent.GetStringExtra(BundleAnnotationFolder);
        }
    }
}
