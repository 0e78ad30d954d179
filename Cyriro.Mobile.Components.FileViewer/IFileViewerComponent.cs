/*
 * Contract for opening local files or URLs for viewing. CanOpen lets a caller check a file before
 * opening it.
 */
namespace Cyriro.Mobile.Components.FileViewer
{
    public interface IFileViewerComponent
    {
        bool CanOpen(string filePath);

        void Open(string filePath);

        void OpenUrl(string url);
    }
}
