/*
 * Stores and reads Stream content as files through System.IO, and leaves GetPath and the
 * external-storage permission check to platform subclasses. Store and StoreAsync create any
 * missing parent folder and then copy the stream into a newly created file; Retrieve hands back an
 * open read stream. DeleteFolder walks the tree through EmptyDirectory, which removes the contents
 * of the folder but not the folder itself. DecompressFileToFolder wraps ExtractToDirectory, which
 * reads entries one by one with SharpZipLib's ZipInputStream and writes each one as a flat file in
 * the target folder. Subclasses can call LogIfRequiredExternalAccessUngranted, which only logs a
 * missing permission and never stops an operation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using MimeTypes;
using Cyriro.Mobile.Application.Support.Logging;
using Throw = Cyriro.Mobile.Application.Support.Error.Exception.Throw;

namespace Cyriro.Mobile.Components.StorageProvider
{
    /// <summary>
    /// Base class that provides the methods and behaviours to access storages provided on the devices.
    /// </summary>
    public abstract class StreamStorageProvider : IStorageProvider<Stream>
    {
        /// <summary>
        /// Chunk size for the copy in StoreAsync and for the read buffer used for each entry in
        /// ExtractToDirectory.
        /// </summary>
        private const int BufferSize = 2048;

        /// <summary>
        /// Receives the errors that methods catch and report as false or a warning instead of
        /// throwing.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.GetPath" />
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

        protected StreamStorageProvider(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.Store" />
        /// </summary>
        public bool Store(string path, Stream content)
        {
            // The argument checks sit outside the try, so anything they throw reaches the caller
            // instead of being logged and turned into false.
            Throw.IfNullOrEmpty(path, nameof(path));
            Throw.IfNull(content, nameof(content));

            var result = false;

            try
            {
                // FileInfo supplies the parent folder, which is created first because File.Create
                // fails when the directory does not exist.
                var fileInfo = new FileInfo(path);

                if (!Directory.Exists(fileInfo.DirectoryName))
                {
                    Directory.CreateDirectory(fileInfo.DirectoryName);
                }

                // File.Create truncates an existing file, so a stored path always holds only the
                // new content.
                using (var fs = File.Create(path))
                {
                    // Rewinds the source so the whole stream is copied even if the caller has
                    // already read from it. A stream that cannot seek throws here, and the catch
                    // below turns that into false.
                    content.Seek(0, SeekOrigin.Begin);

                    content.CopyTo(fs);
                }

                // Reached only when the copy has finished; any exception above skips this line, is
                // logged, and the method returns false.
                result = true;
            }
            catch (Exception e)
            {
                _logger.Error("Unable to create file at " + path, e);
            }

            return result;
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.StoreAsync" />
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown when either <paramref name="path"/> or <paramref name="content"/> is null.</exception>
        /// <exception cref="Exception">Thrown when an unexpected exception occurs.</exception>
        public async Task<bool> StoreAsync(string path, Stream content, CancellationToken cancellationToken)
        {
            // Unlike Store, this does not rewind content, so the copy starts at the stream's
            // current position.
            Throw.IfNullOrEmpty(path, nameof(path));
            Throw.IfNull(content, nameof(content));

            var result = false;

            try
            {
                var fileInfo = new FileInfo(path);

                if (!Directory.Exists(fileInfo.DirectoryName))
                {
                    Directory.CreateDirectory(fileInfo.DirectoryName);
                }

                // If the copy is cancelled or fails, the partly written file is left in place.
                using (var fs = File.Create(path))
                {
                    await content.CopyToAsync(fs, BufferSize, cancellationToken);
                }

                result = true;
            }
            catch (OperationCanceledException e)
            {
                // Cancellation is logged and reported as false, not rethrown.
                _logger.Error("Cancelled creation of file at " + path, e);
            }
            catch (IOException e)
            {
                _logger.Error("Unable to create file at " + path, e);
            }
            catch (ArgumentException e)
            {
                _logger.Error("Unable to create file at " + path, e);
            }
            catch (Exception e)
            {
                // Any other exception is logged and then rethrown. For example,
                // UnauthorizedAccessException derives from neither IOException nor
                // ArgumentException, so it reaches the caller instead of becoming false.
                _logger.Error("Unable to create file at " + path, e);
                throw;
            }

            return result;
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.Retrieve" />
        /// </summary>
        public Stream Retrieve(string path)
        {
            Throw.IfNullOrEmpty(path, nameof(path));

            // The caller owns the returned FileStream and must dispose it. A missing file makes
            // File.OpenRead throw.
            return File.OpenRead(path);
        }


        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.DeleteFile" />
        /// </summary>
        public void DeleteFile(string path)
        {
            Throw.IfNullOrEmpty(path, nameof(path));

            // If the delete is refused with UnauthorizedAccessException, for example because of a
            // read-only attribute, the attributes are logged and reset to Normal, and the delete
            // is tried once more. Any failure on that retry propagates.
            try
            {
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

            // A missing folder is a no-op. An existing folder is emptied but kept, because
            // EmptyDirectory deletes only what is inside it.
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

            // Creates any missing intermediate folders and does nothing when the folder already
            // exists.
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.CheckFileExists" />
        /// </summary>
        public bool CheckFileExists(string path)
        {
            Throw.IfNullOrEmpty(path, nameof(path));

            return File.Exists(path);
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.FindFiles" />
        /// </summary>
        public IEnumerable<string> FindFiles(string folderPath, string filenamePattern)
        {
            Throw.IfNullOrEmpty(folderPath, nameof(folderPath));
            Throw.IfNullOrEmpty(filenamePattern, nameof(filenamePattern));

            // A missing folder gives an empty array instead of an exception. EnumerateFiles is
            // lazy and searches only the top level.
            return !Directory.Exists(folderPath) ? new string[0] : Directory.EnumerateFiles(folderPath, filenamePattern);
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.DecompressFileToFolder" />
        /// </summary>
        /// <returns></returns>
        /// <exception cref="OperationCanceledException"> Thrown when cancellation is requested through <paramref name="cancellationToken"/>. </exception>
        public bool DecompressFileToFolder(string archiveFilePath, string extractFolderPath, CancellationToken cancellationToken)
        {
            Throw.IfNullOrEmpty(archiveFilePath, nameof(archiveFilePath));
            Throw.IfNullOrEmpty(extractFolderPath, nameof(extractFolderPath));

            var result = false;

            try
            {
                // result becomes true only if every entry has been written.
                ExtractToDirectory(archiveFilePath, extractFolderPath, cancellationToken);
                result = true;
            }
            catch (OperationCanceledException)
            {
                // Unlike StoreAsync, cancellation reaches the caller. Entries already extracted
                // stay on disk.
                throw;
            }
            catch (Exception exception)
            {
                // Every other failure, including the FileNotFoundException raised for directory
                // entries, is logged and returned as false.
                _logger.Error("Exception caught in process DecompressFileToFolder", exception);
            }

            return result;
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.AppendBytesToFile" />
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="offset"/> or <paramref name="offset"/>+<paramref name="count"/> exceed size of array <paramref name="data"/> or are negative.</exception>
        public async Task<bool> AppendBytesToFile(FileStream filestream, byte[] data, int offset, int count, string filePath)
        {
            Throw.IfNullOrEmpty(filePath, nameof(filePath));
            Throw.IfNull(data, nameof(data));

            // Checks that offset < data.Length, count >= 1 and offset + count <= data.Length.
            // Example: with a 10-byte array, offset 8 and count 2 pass because 8 + 2 = 10; count 3
            // gives 11 and throws.
            if (offset >= data.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "Offset is not within range.");
            }

            if (count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(count), "Count must not be less than one.");
            }

            if (offset + count > data.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "Last byte index is not within range.");
            }

            var result = false;

            if (data.Length > 0)
            {
                // Writes at the stream's current position. The caller owns the stream, and it is
                // neither flushed nor disposed here.
                await filestream.WriteAsync(data, offset, count);
                result = true;
            }

            return result;
        }

        public long GetFileLength(string filePath)
        {
            // FileInfo.Length throws if the file does not exist.
            return new FileInfo(filePath).Length;
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.GetFileName" />
        /// </summary>
        public string GetFileName(string filePath)
        {
            // Takes the last path segment without checking that the file exists.
            return new FileInfo(filePath).Name;
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.GetFileExtension" />
        /// </summary>
        public string GetFileExtension(string filePath)
        {
            // Includes the leading dot, so "clip.mp4" gives ".mp4"; a name with no dot gives an
            // empty string.
            return new FileInfo(filePath).Extension;
        }

        /// <summary>
        /// <inheritdoc cref="IStorageProvider{T}.GetMimeType" />
        /// </summary>
        public string GetMimeType(string filePath)
        {
            var fileInfo = new FileInfo(filePath);

            // The MIME type comes from the extension alone; the file content is never read.
            return MimeTypeMap.GetMimeType(fileInfo.Extension);
        }

        /// <summary>
        /// Checks the permission only when external storage is requested, and only logs on denial;
        /// nothing is returned or thrown.
        /// </summary>
        protected void LogIfRequiredExternalAccessUngranted(bool externalStorage)
        {
            if (externalStorage && !IsExternalStoragePermissionGranted())
            {
                _logger.Error("External storage permission denied");
            }
        }

        /// <summary>
        /// Deletes files first and then subfolders. Each subfolder is emptied recursively, which
        /// logs every file, before Delete(true) removes it.
        /// </summary>
        private void EmptyDirectory(DirectoryInfo directory)
        {
            foreach (var file in directory.GetFiles())
            {
                _logger.Debug("Deleting " + file.FullName);

                file.Delete();

                // A file still present after Delete only produces a warning. Exceptions thrown by
                // Delete itself propagate.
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

        /// <summary>
        /// Since Android's ZipEntry's FileInfo (e.g. Name) keeps incorrect track of directory and file, manual
        /// calculation is required. Reference from https://stackoverflow.com/a/1380563.
        /// </summary>
        private void ExtractToDirectory(string archiveFilePath, string extractFolderPath, CancellationToken cancellationToken)
        {
            using (var zipStream = new ZipInputStream(File.OpenRead(archiveFilePath)))
            {
                ZipEntry zipEntry;

                // GetNextEntry returns null after the last entry. Until then, reads from zipStream
                // return the data of the current entry.
                while ((zipEntry = zipStream.GetNextEntry()) != null)
                {
                    // Cancellation is checked before each entry and again before each buffer read
                    // inside it.
                    cancellationToken.ThrowIfCancellationRequested();

                    // Entry names that end in "/" have the slash swapped for the platform's directory
                    // separator, so Path.GetFileName returns an empty string. For example, "docs/"
                    // gives "", which is
                    // rejected below. Only the last segment of each name is kept, so every entry
                    // is flattened into extractFolderPath. For example, "a/b.txt" is written to
                    // "b.txt".
                    var entryFileName = Path.GetFileName(zipEntry.Name.EndsWith("/") ? zipEntry.Name.Remove(zipEntry.Name.Length - 1, 1) + Path.DirectorySeparatorChar : zipEntry.Name) ?? string.Empty;

                    // Directory entries end up with an empty name and throw here. This stops
                    // extraction of the whole archive, and the entries written before it remain.
                    if (string.IsNullOrEmpty(entryFileName))
                    {
                        throw new FileNotFoundException(zipEntry.Name);
                    }

                    // entryFileName is a single segment, so targetDirectory is always
                    // extractFolderPath. Two entries with the same last segment write to the same
                    // file, and File.Create lets the later one replace the earlier.
                    var fileOrDirectoryPath = Path.Combine(extractFolderPath, entryFileName);

                    var targetDirectory = Path.GetDirectoryName(fileOrDirectoryPath);

                    if (targetDirectory?.Length > 0)
                    {
                        Directory.CreateDirectory(targetDirectory);
                    }

                    using (var writer = File.Create(fileOrDirectoryPath))
                    {
                        var data = new byte[BufferSize];
                        while (true)
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            // Read returns at most 2048 bytes and returns 0 at the end of the
                            // entry. Example: a 5000-byte entry is read as 2048, 2048 and 904
                            // bytes, then 0 ends the loop.
                            var size = zipStream.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                writer.Write(data, 0, size);
                            }
                            else break;
                        }
                    }
                }
            }
        }
    }
}
