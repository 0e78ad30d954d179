/*
 * Stores and reads text content as files through System.IO, with the same folder, file, lookup and
 * deletion behaviour as the Stream-based provider. Store writes the whole string with
 * File.WriteAllText after creating any missing parent folder, and StoreAsync runs Store on a
 * thread-pool task. Retrieve reads the whole file back as one string. Decompression and byte
 * appending throw NotSupportedException. Subclasses supply GetPath and the external-storage
 * permission check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Logging;
using MimeTypes;
using Throw = Cyriro.Mobile.Application.Support.Error.Exception.Throw;

namespace Cyriro.Mobile.Components.StorageProvider
{
    public abstract class StringStorageProvider : IStorageProvider<string>
    {
        /// <summary>
        /// Receives errors that Store catches and the warnings from EmptyDirectory.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Subclasses turn the internal or external storage choice and an optional filename into a
        /// concrete path.
        /// </summary>
        public abstract string GetPath(bool externalStorage, string filename = null);

        /// <summary>
        /// Checks required for Android platform. If external storage permission is not granted, log it and return.
        /// </summary>
        /// <returns>
        /// true if the permission is granted.
        /// false if the permission is not granted.
        /// </returns>
        protected abstract bool IsExternalStoragePermissionGranted();

        protected StringStorageProvider(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.Store" />
        /// </summary>
        public bool Store(string path, string content)
        {
            // The checks run before the try, so their exceptions reach the caller instead of being
            // turned into false.
            Throw.IfNullOrEmpty(path, nameof(path));
            Throw.IfNull(content, nameof(content));

            var result = false;

            try
            {
                var fileInfo = new FileInfo(path);

                // The parent folder is created first because File.WriteAllText fails when the
                // directory is missing.
                if (!Directory.Exists(fileInfo.DirectoryName))
                {
                    Directory.CreateDirectory(fileInfo.DirectoryName);
                }

                // Overwrites any existing file and writes UTF-8 without a byte order mark.
                File.WriteAllText(path, content);
                result = true;
            }
            catch (Exception e)
            {
                // Any failure is logged and reported as false.
                _logger.Error("Unable to create file at " + path, e);
            }

            return result;
        }

        public Task<bool> StoreAsync(string path, string content, CancellationToken cancellationToken)
        {
            // Arguments are checked on the caller's thread, so bad input throws before any task
            // exists.
            Throw.IfNullOrEmpty(path, nameof(path));
            Throw.IfNull(content, nameof(content));

            // The token only stops the task from starting. If it is already cancelled, the
            // returned task is cancelled and awaiting it throws; once Store is running, it
            // finishes, and its own errors come back as false.
            return Task.Run(() => Store(path, content), cancellationToken);
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.Retrieve" />
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string Retrieve(string path)
        {
            Throw.IfNullOrEmpty(path, nameof(path));

            // Reads the whole file into memory, detecting the encoding from a byte order mark and
            // otherwise assuming UTF-8. A missing file throws.
            return File.ReadAllText(path);
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.DeleteFile" />
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public void DeleteFile(string path)
        {
            Throw.IfNullOrEmpty(path, nameof(path));

            try
            {
                // If the delete is refused with UnauthorizedAccessException, the attributes are
                // logged and reset to Normal, and the delete is tried once more. A second failure
                // propagates.
                File.Delete(path);
            }
            catch (UnauthorizedAccessException)
            {
                var fileAttribute = File.GetAttributes(path);

                _logger.Error($"Error deleting file: {path} with attribute: {fileAttribute}.");

                _logger.Info("Setting file: " + path + " attribute to normal and re-trying.");

                File.SetAttributes(path, FileAttributes.Normal);

                File.Delete(path);
            }
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.DeleteFolder" />
        /// </summary>
        /// <param name="path"></param>
        public void DeleteFolder(string path)
        {
            Throw.IfNullOrEmpty(path, nameof(path));

            // A missing folder is a no-op. An existing one is emptied but not removed.
            if (Directory.Exists(path))
            {
                EmptyDirectory(new DirectoryInfo(path));
            }
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.CheckFolderExists" />
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool CheckFolderExists(string path)
        {
            Throw.IfNullOrEmpty(path, nameof(path));

            return Directory.Exists(path);
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.CreateFolder" />
        /// </summary>
        /// <param name="path"></param>
        public void CreateFolder(string path)
        {
            Throw.IfNullOrEmpty(path, nameof(path));

            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.CheckFileExists" />
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool CheckFileExists(string path)
        {
            Throw.IfNullOrEmpty(path, nameof(path));

            return File.Exists(path);
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.FindFiles" />
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="filenamePattern"></param>
        /// <returns></returns>
        public IEnumerable<string> FindFiles(string folderPath, string filenamePattern)
        {
            Throw.IfNullOrEmpty(folderPath, nameof(folderPath));
            Throw.IfNullOrEmpty(filenamePattern, nameof(filenamePattern));

            // A missing folder gives an empty array. Enumeration is lazy and covers only the top
            // level.
            return !Directory.Exists(folderPath) ? new string[0] : Directory.EnumerateFiles(folderPath, filenamePattern);
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.DecompressFileToFolder" />
        /// </summary>
        public bool DecompressFileToFolder(string archiveFilePath, string extractFolderPath, CancellationToken cancellationToken)
        {
            // Unlike the Stream provider, which returns false on failure, this always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.AppendBytesToFile" />
        /// </summary>
        public Task<bool> AppendBytesToFile(FileStream fileStream, byte[] data, int offset, int count, string filePath)
        {
            // Always throws; byte appending is available only on the Stream provider.
            throw new NotSupportedException();
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.GetFileLength" />
        /// </summary>
        public long GetFileLength(string filePath)
        {
            // Throws if the file does not exist.
            return new FileInfo(filePath).Length;
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.GetFileName" />
        /// </summary>
        public string GetFileName(string filePath)
        {
            return new FileInfo(filePath).Name;
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.GetFileExtension" />
        /// </summary>
        public string GetFileExtension(string filePath)
        {
            // Includes the leading dot, or is empty when the name has no extension.
            return new FileInfo(filePath).Extension;
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.GetMimeType" />
        /// </summary>
        public string GetMimeType(string filePath)
        {
            var fileInfo = new FileInfo(filePath);

            // Looked up from the extension only.
            return MimeTypeMap.GetMimeType(fileInfo.Extension);
        }

        protected void LogIfRequiredExternalAccessUngranted(bool externalStorage)
        {
            // Internal storage skips the check. A denied permission is only logged and blocks
            // nothing.
            if (externalStorage && !IsExternalStoragePermissionGranted())
            {
                _logger.Error("External storage permission denied");
            }
        }

        /// <summary>
        /// Deletes files, then empties each subfolder recursively and removes it with Delete(true).
        /// A file or folder still present afterwards only logs a warning.
        /// </summary>
        private void EmptyDirectory(DirectoryInfo directory)
        {
            foreach (var file in directory.GetFiles())
            {
                _logger.Debug("Deleting " + file.FullName);

                file.Delete();

                if (File.Exists(file.FullName))
                {
                    _logger.Warn("Failed to delete: " + file.FullName);
                }
            }

            foreach (var subDirectory in directory.GetDirectories())
            {
                EmptyDirectory(subDirectory);
                _logger.Debug("Deleting " + subDirectory.FullName);

                subDirectory.Delete(true);

                if (Directory.Exists(subDirectory.FullName))
                {
                    _logger.Warn("Failed to delete: " + subDirectory.FullName);
                }
            }
        }
    }
}
