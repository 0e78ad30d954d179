/*
 * Logs the requested file path to the console and returns an already-completed task that wraps a
 * new, empty in-memory stream.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;

using Android.Graphics;
using Android.Media;

namespace Cyriro.Mobile.Components.ThumbnailService.Droid
{
    public class DroidThumbnailService : IThumbnailService
    {
        public Task<Stream> GenerateThumbnailForFileAsync(string filePath, float thumbnailSize, CancellationToken cancellationToken)
        {
            System.Console.WriteLine("Thumbnail: " + filePath);

            // The task is completed before it is returned, so awaiting callers resume at once; the
            // stream has length zero, so a reader gets no bytes.
            return Task.FromResult<Stream>(new MemoryStream());
        }
    }
}
