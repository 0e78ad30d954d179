/*
 * Contract for producing a thumbnail image stream of a file asynchronously at a requested size.
 * The token lets the caller cancel the work.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Cyriro.Mobile.Components.ThumbnailService
{
    public interface IThumbnailService
    {
        Task<Stream> GenerateThumbnailForFileAsync(string filePath, float thumbnailSize, CancellationToken cancellationToken);
    }
}
