/*
 * Contract for getting a storage path, internal or external, optionally for a given file name.
 */
namespace Cyriro.Mobile.Application.Support.PathProvider
{
    public interface IPathProvider
    {
        string GetPath(bool externalStorage, string filename = null);
    }
}
