/*
 * The kinds of download task: a job or a collection.
 */
namespace Cyriro.Mobile.Models.Download
{
    public enum DownloadTaskType
    {
        Job,
        Collection
    }
}
