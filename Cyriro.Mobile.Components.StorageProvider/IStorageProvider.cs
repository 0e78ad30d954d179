using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Cyriro.Mobile.Components.StorageProvider
{
    /// <summary>
    /// Interface declaring usable methods a storage provider is expected to provide and behave as. Please treat this
    /// storage provider as a repository and do not bypass its interface. It should be used to store and retrieve
    /// "specific type" of contents. For instance, if this storage provider is for streamable contents (specified by T)
    /// such as videos, audio or discrete images, it should store and retrieve those types of content only and must not
    /// store other forms of contents such as android packages.
    /// </summary>
    /// <typeparam name="T">
    /// Type for content.
    /// </typeparam>
    public interface IStorageProvider<T>
    {
        /// <summary>
        /// Store a content at the path.
        /// Custom string format as paths are used by different storage providers.
        /// </summary>
        bool Store(string path, T content);

        /// <summary>
        /// Store a content at the path.
        /// Custom string format as paths are used by different storage providers.
        /// </summary>
        Task<bool> StoreAsync(string path, T content, CancellationToken cancellationToken);

        /// <summary>
        /// Retrieve a content at the path.
        /// Custom string format as paths are used by different storage providers.
        /// </summary>
        T Retrieve(string path);

        /// <summary>
        /// Delete a file.
        /// </summary>
        /// <param name="path">
        /// File path to delete.
        /// </param>
        void DeleteFile(string path);

        /// <summary>
        /// Deletes all contents in a specified folder.
        /// </summary>
        /// <param name="path">
        /// Folder path to delete.
        /// </param>
        void DeleteFolder(string path);

        /// <summary>
        /// Check existence of a specified folder.
        /// </summary>
        /// <param name="path">
        /// Folder path.
        /// </param>
        /// <returns>
        /// true if the folder exists.
        /// false if the folder does not exist.
        /// </returns>
        bool CheckFolderExists(string path);

        /// <summary>
        /// Create a folder at a specified path.
        /// </summary>
        /// <param name="path">
        /// Folder path.
        /// </param>
        void CreateFolder(string path);

        /// <summary>
        /// Check existence of a specified file.
        /// </summary>
        /// <param name="path">
        /// File path.
        /// </param>
        /// <returns>
        /// true if the file exists.
        /// false if the file does not exist.
        /// </returns>
        bool CheckFileExists(string path);

        /// <summary>
        /// Find all files inside (same level) a specified folder matching provided filename pattern. Pattern is a search
        /// pattern that may contain wildcards.
        /// </summary>
        /// <param name="folderPath">
        /// Folder path.
        /// </param>
        /// <param name="filenamePattern">
        /// Filename pattern.
        /// </param>
        /// <returns>
        /// IEnumerable of string representing filepath of all matching files. If none or the specified folder does not
        /// exist, empty IEnumerable of string shall be returned.
        /// </returns>
        IEnumerable<string> FindFiles(string folderPath, string filenamePattern);

        /// <summary>
        /// Return path by factoring in storages and folderPath.
        /// </summary>
        /// <param name="externalStorage">
        /// If true, use external storage.
        /// If false, use internal storage.
        /// </param>
        /// <param name="filename">
        /// Filename to define specific path after resolving provided folder path. If null, return path only.
        /// </param>
        /// <returns>
        ///  New path combining storage and folderPath with/without filename.
        /// </returns>
        string GetPath(bool externalStorage, string filename = null);

        /// <summary>
        /// Decompress zipped file at <paramref name="archiveFilePath"/> to <paramref name="extractFolderPath"/>.
        /// </summary>
        /// <returns>
        /// true if the archive was decompressed.
        /// false if decompression failed.
        /// </returns>
        bool DecompressFileToFolder(string archiveFilePath, string extractFolderPath, CancellationToken cancellationToken);

        /// <summary>
        /// Append byte array to file at filePath.
        /// </summary>
        /// <param name="fileStream">
        /// FileStream of file at filePath.
        /// </param>
        /// <param name="data">
        /// Byte array to be written to file.
        /// </param>
        /// <param name="offset">
        /// Offset from which data[] should be written.
        /// </param>
        /// <param name="count">
        /// Number of byte to be copied.
        /// </param>
        /// <param name="filePath">
        /// File path.
        /// </param>
        /// <returns>
        /// true after the successful operation.
        /// false if nothing to be written to file.
        /// </returns>

        Task<bool> AppendBytesToFile(FileStream fileStream, byte[] data, int offset, int count, string filePath);

        /// <summary>
        /// Gets the file length.
        /// </summary>
        /// <param name="filePath">
        /// File path.
        /// </param>
        /// <returns>
        /// File length.
        /// </returns>
        long GetFileLength(string filePath);

        /// <summary>
        /// Get filename by parsing <paramref name="filePath"/>.
        /// </summary>
        string GetFileName(string filePath);

        /// <summary>
        /// Get file extension by parsing <paramref name="filePath"/>.
        /// </summary>
        string GetFileExtension(string filePath);

        /// <summary>
        /// Gets MimeType of the file by looking up known mappings and sharpen it by using the file extension.
        /// </summary>
        /// <param name="filePath">
        /// File path.
        /// </param>
        /// <returns>
        /// MimeType of the file based on known mappings or extension matching.
        /// </returns>
        string GetMimeType(string filePath);
    }

}
