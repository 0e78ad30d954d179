/*
 * Wraps Android's system DownloadManager so callers can queue file downloads, look them up, and
 * remove them through the IDownloaderComponent interfaces. QueueDownload hands back the long id
 * that the manager assigns, and the same ids are used to filter queries and removals. Every query
 * method runs a DownloadManager.Query and walks the resulting cursor row by row. Each row goes
 * through BuildDownloadResult, which maps the platform's status and reason codes onto
 * DownloadResult. All methods share the one manager instance obtained when the component is
 * constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Net;

namespace Cyriro.Mobile.Components.Downloader.Droid
{
    using Application = Android.App.Application;

    /// <summary>
    /// Implements both the Android-specific and the shared downloader interfaces, so either
    /// contract resolves to this same behaviour.
    /// </summary>
    public class DownloaderComponent : IDroidDownloaderComponent, IDownloaderComponent
    {
        /// <summary>
        /// Fetched once from the application context's system services and reused by every method,
        /// so the component needs no Activity.
        /// </summary>
        private readonly DownloadManager _downloadManager;

        public DownloaderComponent()
        {
            _downloadManager = (DownloadManager) (Application.Context)
                .GetSystemService(Context.DownloadService);
        }

        /// <summary>
        /// Passes every id to the manager in a single call and reports whether each one was
        /// removed.
        /// </summary>
        public bool RemoveDownloadsById(long[] downloadIds)
        {
            // https://developer.android.com/reference/android/app/DownloadManager#remove(long...)

            var removed = _downloadManager.Remove(downloadIds);

            // An id the manager does not know is not counted, so a single unknown id among the
            // three makes the result false even though the other two were removed.
            return removed == downloadIds.Length;
        }

        /// <summary>
        /// Returns one DownloadResult per id the manager still knows, in cursor order; ids it does
        /// not know simply produce no entry.
        /// </summary>
        public IEnumerable<DownloadResult> GetDownloadStateById(long[] downloadIds)
        {
            // https://developer.android.com/reference/android/app/DownloadManager.Query#setFilterById(long...)

            var downloadManagerQuery = new DownloadManager.Query();
            downloadManagerQuery.SetFilterById(downloadIds);

            var cursor = _downloadManager.InvokeQuery(downloadManagerQuery);
            // Positions the cursor on its first row; the loop below reads from this position
            // onward.
            cursor.MoveToFirst();

            var outputResult = new List<DownloadResult>();

            // The Count check stops an empty result from being read, so no matching rows gives an
            // empty list.
            while (cursor.Count > 0 && !cursor.IsAfterLast)
            {
                outputResult.Add(BuildDownloadResult(cursor));
                cursor.MoveToNext();
            }

            // Closed only after every row has been copied into DownloadResult objects, so the
            // returned list does not depend on the cursor.
            cursor.Close();

            return outputResult;
        }

        /// <summary>
        /// Returns downloads that have reached a final state, whether they succeeded or failed.
        /// </summary>
        public IEnumerable<DownloadResult> GetFinishedDownloads()
        {
            // https://developer.android.com/reference/android/app/DownloadManager.Query#setFilterByStatus(int)

            var downloadManagerQuery = new DownloadManager.Query();
            // The status values are bit flags, and OR-ing them makes the filter match rows in
            // either state.
            downloadManagerQuery.SetFilterByStatus(DownloadStatus.Failed |
                                                   DownloadStatus.Successful);

            var cursor = _downloadManager.InvokeQuery(downloadManagerQuery);
            cursor.MoveToFirst();

            var outputResult = new List<DownloadResult>();

            while (cursor.Count > 0 && !cursor.IsAfterLast)
            {
                outputResult.Add(BuildDownloadResult(cursor));
                cursor.MoveToNext();
            }

            cursor.Close();

            return outputResult;
        }

        /// <summary>
        /// With no filter set, the query returns every download the manager exposes to this app.
        /// </summary>
        public IEnumerable<DownloadResult> GetAllDownloads()
        {
            // https://developer.android.com/reference/android/app/DownloadManager.Query#public-methods

            var downloadManagerQuery = new DownloadManager.Query();

            var cursor = _downloadManager.InvokeQuery(downloadManagerQuery);
            cursor.MoveToFirst();

            var outputResult = new List<DownloadResult>();

            while (cursor.Count > 0 && !cursor.IsAfterLast)
            {
                outputResult.Add(BuildDownloadResult(cursor));
                cursor.MoveToNext();
            }

            cursor.Close();

            return outputResult;
        }

        /// <summary>
        /// Returns the manager's id for the new download; that id is what the query and removal
        /// methods accept.
        /// </summary>
        public long QueueDownload(string url, string destinationPath = "")
        {
            var sourceUri = Android.Net.Uri.Parse(url);
            var request = new DownloadManager.Request(sourceUri);

            if (string.IsNullOrEmpty(destinationPath))
            {
                // An empty destination falls back to the URL's last path segment, so a path ending
                // in "/files/report.pdf" saves as "report.pdf". A URL with no path segment gets a
                // 32-character hex GUID name instead.
                destinationPath = string.IsNullOrEmpty(sourceUri.LastPathSegment)
                    ? Guid.NewGuid().ToString("N")
                    : sourceUri.LastPathSegment;
            }

            // https://developer.android.com/reference/android/app/DownloadManager.Request#setNotificationVisibility(int)
            request.SetNotificationVisibility(DownloadVisibility.Hidden);

            // The null type puts the file directly in the root of the app's external files
            // directory, under destinationPath.
            request.SetDestinationInExternalFilesDir(Application.Context, null, destinationPath);
            request.SetAllowedOverMetered(true);
            // Together with the hidden notification above, this keeps the download out of sight of
            // the user.
            request.SetVisibleInDownloadsUi(false);

            return _downloadManager.Enqueue(request);
        }

        /// <summary>
        /// Collects the ids of every known download and removes them in one batch; the success flag
        /// from the removal is not used.
        /// </summary>
        public void RemoveAllDownloadsFromQueue()
        {
            var idsToRemove = new List<long>();

            GetAllDownloads().ToList()
                .ForEach(x => { idsToRemove.Add(x.Id); });

            // Skips the removal call entirely when no downloads exist.
            if (idsToRemove.Any())
            {
                RemoveDownloadsById(idsToRemove.ToArray());
            }
        }

        /// <summary>
        /// Reads the cursor's current row without moving it; the callers advance the cursor between
        /// calls.
        /// </summary>
        private DownloadResult BuildDownloadResult(ICursor cursor)
        {
            var id = cursor.GetLong(cursor.GetColumnIndex(DownloadManager.ColumnId));
            var bytesSoFar = cursor.GetLong(cursor.GetColumnIndex(DownloadManager.ColumnBytesDownloadedSoFar));
            var totalSize = cursor.GetLong(cursor.GetColumnIndex(DownloadManager.ColumnTotalSizeBytes));
            var destinationFilePath =
                cursor.GetString(cursor.GetColumnIndex(DownloadManager.ColumnLocalUri));
            var destinationUrl = cursor.GetString(cursor.GetColumnIndex(DownloadManager.ColumnUri));
            int status = cursor.GetInt(cursor.GetColumnIndex(DownloadManager.ColumnStatus));
            int reason = cursor.GetInt(cursor.GetColumnIndex(DownloadManager.ColumnReason));

            var downloadResult = new DownloadResult
            {
                Id = id,
                BytesDownloaded = bytesSoFar,
                TotalFileSizeBytes = totalSize,
                DestinationFilePath = !string.IsNullOrEmpty(destinationFilePath)
                    ? Android.Net.Uri.Parse(destinationFilePath).Path
                    : string.Empty,
                DestinationUrl = destinationUrl
            };

            // A status outside these five cases leaves Status at its default and ErrorDescription
            // unset.
            switch (status)
            {
                case (int) DownloadStatus.Paused:

                    // https://developer.android.com/reference/android/app/DownloadManager#STATUS_PAUSED

                    downloadResult.Status = DownloadResultStatus.Paused;
                    // For paused rows the reason column holds a pause cause, so it is translated
                    // with the pause table rather than the error table.
                    downloadResult.ErrorDescription = GetPausedReasonDescription(reason);
                    break;

                case (int) DownloadStatus.Pending:

                    // https://developer.android.com/reference/android/app/DownloadManager#STATUS_PENDING

                    downloadResult.Status = DownloadResultStatus.Pending;
                    break;

                case (int) DownloadStatus.Running:

                    // https://developer.android.com/reference/android/app/DownloadManager#STATUS_RUNNING

                    downloadResult.Status = DownloadResultStatus.Running;
                    break;

                case (int) DownloadStatus.Successful:

                    // https://developer.android.com/reference/android/app/DownloadManager#STATUS_SUCCESSFUL

                    downloadResult.Status = DownloadResultStatus.Successful;
                    break;

                case (int) DownloadStatus.Failed:

                    // https://developer.android.com/reference/android/app/DownloadManager#STATUS_FAILED

                    downloadResult.Status = DownloadResultStatus.Failed;
                    // For failed rows the same reason column holds an error code, so it goes
                    // through the error table instead.
                    downloadResult.ErrorDescription = GetErrorDescription(reason);
                    break;
            }

            return downloadResult;
        }

        /// <summary>
        /// Turns a failure reason code into a fixed text name, or into the number itself when no
        /// case matches.
        /// </summary>
        private string GetErrorDescription(int reason)
        {
            var output = string.Empty;

            switch (reason)
            {
                // https://developer.android.com/reference/android/app/DownloadManager#ERROR_UNKNOWN
                case (int) DownloadError.Unknown:
                    output = "ERROR_UNKNOWN";
                    break;

                // https://developer.android.com/reference/android/app/DownloadManager#ERROR_FILE_ERROR
                case (int) DownloadError.FileError:
                    output = "FILE_ERROR";
                    break;

                // https://developer.android.com/reference/android/app/DownloadManager#ERROR_CANNOT_RESUME
                case (int) DownloadError.CannotResume:
                    output = "CANNOT_RESUME";
                    break;

                // https://developer.android.com/reference/android/app/DownloadManager#ERROR_HTTP_DATA_ERROR
                case (int) DownloadError.HttpDataError:
                    output = "HTTP_DATA_ERROR";
                    break;

                // https://developer.android.com/reference/android/app/DownloadManager#ERROR_DEVICE_NOT_FOUND
                case (int) DownloadError.DeviceNotFound:
                    output = "EXTERNAL_STORAGE_DEVICE_NOT_FOUND";
                    break;

                // https://developer.android.com/reference/android/app/DownloadManager#ERROR_TOO_MANY_REDIRECTS
                case (int) DownloadError.TooManyRedirects:
                    output = "TOO_MANY_REDIRECTS";
                    break;

                // https://developer.android.com/reference/android/app/DownloadManager#ERROR_FILE_ALREADY_EXISTS
                case (int) DownloadError.FileAlreadyExists:
                    output = "FILE_ALREADY_EXISTS";
                    break;

                // https://developer.android.com/reference/android/app/DownloadManager#ERROR_INSUFFICIENT_SPACE
                case (int) DownloadError.InsufficientSpace:
                    output = "INSUFFICIENT_SPACE";
                    break;

                // https://developer.android.com/reference/android/app/DownloadManager#ERROR_UNHANDLED_HTTP_CODE
                case (int) DownloadError.UnhandledHttpCode:
                    output = "UNHANDLED_HTTP_CODE";
                    break;

                // Any unmatched code comes back as its decimal text, so 404 yields "404".
                default:
                    output = reason.ToString();
                    break;
            }

            return output;
        }

        /// <summary>
        /// Turns a pause reason code into a text name; this table has no default case.
        /// </summary>
        private string GetPausedReasonDescription(int reason)
        {
            var output = string.Empty;

            switch (reason)
            {
                // https://developer.android.com/reference/android/app/DownloadManager#PAUSED_QUEUED_FOR_WIFI
                case (int) PausedReason.QueuedForWifi:
                    output = "QUEUED_FOR_WIFI";
                    break;

                // https://developer.android.com/reference/android/app/DownloadManager#PAUSED_UNKNOWN
                case (int) PausedReason.Unknown:
                    output = "UNKNOWN";
                    break;

                // https://developer.android.com/reference/android/app/DownloadManager#PAUSED_WAITING_FOR_NETWORK
                case (int) PausedReason.WaitingForNetwork:
                    output = "WAITING_FOR_NETWORK";
                    break;

                // https://developer.android.com/reference/android/app/DownloadManager#PAUSED_WAITING_TO_RETRY
                case (int) PausedReason.WaitingToRetry:
                    output = "WAITING_TO_RETRY";
                    break;
            }

            // An unrecognised pause reason returns the empty string set at the start of the
            // method.
            return output;
        }
    }
}
