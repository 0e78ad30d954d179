/*
 * Uploads one block of a resource file for a sync task run by an Android job and tells the caller
 * whether to retry. The method marks the task in progress through the repository and publishes a
 * Started message. Under a process-wide lock it loads or computes and caches a SHA-256 hash of the
 * whole file, then reads and hashes the block's bytes. It sends the block and both hashes to the
 * resource API. It maps the outcome to a SyncQueueServiceResult, or rethrows cancellation as
 * OperationCanceledException, and publishes Completed on every exit.
 */
#region Using Directives

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App.Job;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Components.Hashing;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Models.Sync;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.Services.Support;
using WorkfloPlus.Core.WebApi.Resource;

#endregion

namespace WorkfloPlus.AndroidSyncQueue
{
    public class ResourceUploadSyncQueueProcessor
    {
        #region Private Constants

        /// <summary>
        /// Root folder in string storage for cached hashes, with one subfolder per ResourceId.
        /// </summary>
        private const string SyncResourceUploadTaskPath = "SyncResourceUploadTasks";

        /// <summary>
        /// Holds the whole-file hash. While this file exists, later blocks of the same resource
        /// reuse the hash instead of rereading the entire file.
        /// </summary>
        private const string ResourceHashFileName = "ResourceFileHash.txt";

        #endregion

        #region Private Fields

        /// <summary>
        /// Reads and writes the cached hash text. The resource file itself is opened through the
        /// stream provider below.
        /// </summary>
        private readonly IStorageProvider<string> _storageProvider;

        private readonly IStorageProvider<Stream> _streamStorageProvider;

        private readonly ILogger _logger;

        private readonly IResourceUploadSyncTaskRepository _resourceUploadSyncTaskRepository;

        private readonly IResourceApi _resourceApi;

        private readonly IEventMessenger _eventMessenger;

        private readonly IHashProvider _hashProvider;

        private readonly IResourceLocator _resourceLocator;

        #endregion

        #region Constructors

        public ResourceUploadSyncQueueProcessor(IStorageProvider<string> storageProvider,
                                                IStorageProvider<Stream> streamStorageProvider,
                                                ILogger logger,
                                                IResourceUploadSyncTaskRepository resourceUploadSyncTaskRepository,
                                                IResourceApi resourceApi,
                                                IEventMessenger eventMessenger,
                                                IHashProvider hashProvider,
                                                IResourceLocator resourceLocator)
        {
            _storageProvider = storageProvider;
            _streamStorageProvider = streamStorageProvider;
            _logger = logger;
            _resourceUploadSyncTaskRepository = resourceUploadSyncTaskRepository;
            _resourceApi = resourceApi;
            _eventMessenger = eventMessenger;
            _hashProvider = hashProvider;
            _resourceLocator = resourceLocator;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Static, so it is shared by every instance. If two block tasks for one resource ran at
        /// once, both could find the hash file missing, hash the file and write it. The lock
        /// serializes that check-then-store step together with the block read.
        /// </summary>
        private static readonly object _lockObj = new object();

        /// <summary>
        /// Returns Success, FailedShouldRetry, FailedNoRetry or FailedShouldRetryNow. Cancellation
        /// is reported by throwing OperationCanceledException, not through a result value.
        /// </summary>
        public async Task<SyncQueueServiceResult> ProcessResourceUploadSyncTask(JobParameters jobParameters,
                                                                                ResourceUploadSyncTask syncTask,
                                                                                CancellationToken cancellationToken)
        {
            try
            {
                //Prepare block

                _logger.Info($"SyncTaskId=[{syncTask.SyncTaskId}] JobId=[{jobParameters.JobId}] - ProcessResourceUpload - Processing ResourceId=[{syncTask.ResourceId}] block {syncTask.BlockNumber} of {syncTask.NumBlocks} for JobInstanceId=[{syncTask.JobInstanceId}]");

                // Runs before any file or network work. This method never writes a later status;
                // it only returns the outcome.
                await _resourceUploadSyncTaskRepository.UpdateSyncTaskStatusAsync(syncTask.SyncTaskId, SyncTaskStatus.IN_PROGRESS);

                // The finally block publishes the matching Completed message. It does so even when
                // an exception is thrown here or earlier, such as from the status update.
                _eventMessenger.Publish(new SyncUploadMessage
                {
                    JobInstanceId = syncTask.JobInstanceId,
                    MessageType = SyncUploadMessageType.Started
                });

                // Declared outside the lock because C# forbids await inside a lock statement. The
                // upload after the lock still needs these values.
                byte[] fileBlock;
                string fileBlockHash;
                string resourceFileHash;

                lock (_lockObj)
                {
                    // Builds SyncResourceUploadTasks/<ResourceId>/ResourceFileHash.txt.
                    string resourceFileHashPath = Path.Combine(SyncResourceUploadTaskPath, syncTask.ResourceId.ToString(), ResourceHashFileName);
                    string storedResourceFileHashPath = _storageProvider.GetPath(false, resourceFileHashPath);

                    string resourceFilePath = _resourceLocator.GetResourceFilePath(syncTask.ResourceId);

                    using (Stream resourceFileStream = _streamStorageProvider.Retrieve(resourceFilePath))
                    {
                        // Only the first block processed for a resource pays the cost of hashing
                        // the full file.
                        if (_storageProvider.CheckFileExists(storedResourceFileHashPath))
                        {
                            resourceFileHash = _storageProvider.Retrieve(storedResourceFileHashPath);
                        }
                        else
                        {
                            _logger.Info($"SyncTaskId=[{syncTask.SyncTaskId}] JobId=[{jobParameters.JobId}] - ProcessResourceUpload - Preparing resource file hash for ResourceId=[{syncTask.ResourceId}]");
                            // Hashing consumes the stream, which is why the position is set
                            // explicitly before the block is read.
                            resourceFileHash = _hashProvider.GenerateSha256Hash(resourceFileStream);
                            _logger.Info($"SyncTaskId=[{syncTask.SyncTaskId}] JobId=[{jobParameters.JobId}] - ProcessResourceUpload - Resource file hash: {resourceFileHash}");

                            _storageProvider.Store(storedResourceFileHashPath, resourceFileHash);
                        }

                        // The buffer is always BlockSize long. If fewer bytes remain in the file,
                        // the tail stays zero, and the whole buffer, zeros included, is hashed and
                        // sent.
                        fileBlock = new byte[syncTask.BlockSize];
                        resourceFileStream.Position = syncTask.BlockOffset;
                        int totalRead = 0, bytesRead;
                        // Read may return fewer bytes than asked for, so the loop continues until
                        // the buffer is full or Read returns 0 at end of stream. With BlockSize
                        // 4096, reads of 1000 and then 3096 bring totalRead to 4096 and the loop
                        // stops.
                        while (totalRead < syncTask.BlockSize && (bytesRead = resourceFileStream.Read(fileBlock, totalRead, syncTask.BlockSize - totalRead)) > 0)
                            totalRead += bytesRead;

                        fileBlockHash = _hashProvider.GenerateSha256Hash(fileBlock);
                    }
                }

                //Upload block

                _logger.Info($"SyncTaskId=[{syncTask.SyncTaskId}] JobId=[{jobParameters.JobId}] - ProcessResourceUpload - Uploading {syncTask.BlockSize} bytes for ResourceId=[{syncTask.ResourceId}] block {syncTask.BlockNumber} of {syncTask.NumBlocks} - Block hash: {fileBlockHash}");

                // Checked after the lock and before the network call, so a cancelled job never
                // starts an upload.
                cancellationToken.ThrowIfCancellationRequested();

                // The end offset is inclusive. With offset 8192 and size 4096, the range sent is
                // 8192 to 12287. Both hashes are lowercased before sending.
                var uploadResult = await _resourceApi.UploadResourceBlockAsync(syncTask.ResourceId,
                                                                               syncTask.BlockOffset,
                                                                               syncTask.BlockOffset + syncTask.BlockSize - 1,
                                                                               fileBlock,
                                                                               fileBlockHash.ToLower(),
                                                                               syncTask.BlockNumber,
                                                                               syncTask.NumBlocks,
                                                                               syncTask.FileLength,
                                                                               resourceFileHash.ToLower(),
                                                                               syncTask.FileContentType,
                                                                               syncTask.Filename,
                                                                               syncTask.FileExtension,
                                                                               cancellationToken);

                // Success needs both a Success API status and a true result flag. Any other
                // combination falls through to the failure handling.
                if (uploadResult.Status == Core.WebApi.ApiResultStatus.Success && uploadResult.Result)
                {
                    _logger.Info($"SyncTaskId=[{syncTask.SyncTaskId}] JobId=[{jobParameters.JobId}] - ProcessResourceUpload - Upload completed successfully");

                    return SyncQueueServiceResult.Success;
                }

                // The exception thrown here is caught by the OperationCanceledException handler
                // below, which logs it and rethrows it to the caller.
                if (cancellationToken.IsCancellationRequested)
                {
                    _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessResourceUpload - Upload failed but cancellation was requested - SyncTask will be set back to pending for retry");

                    throw new OperationCanceledException("ProcessResourceUpload - Upload failed but cancellation was requested - SyncTask will be set back to pending for retry", cancellationToken);
                }

                // Retrying is the default. Only an InvalidStatusCodeException can turn it off,
                // depending on what SyncQueueServiceRetryCriteria decides for its HTTP code. A
                // missing exception or any other exception type keeps the retry.
                bool shouldRetry = true;
                if (uploadResult.Exception != null)
                {
                    if (uploadResult.Exception is InvalidStatusCodeException invalidException)
                        shouldRetry = SyncQueueServiceRetryCriteria.ShouldRetry(invalidException.HttpCode);
                }

                if (shouldRetry)
                {
                    _logger.Warn($"SyncTaskId=[{syncTask.SyncTaskId}] JobId=[{jobParameters.JobId}] - ProcessResourceUpload - Failed but will retry");

                    return SyncQueueServiceResult.FailedShouldRetry;
                }
                else
                {
                    _logger.Error($"SyncTaskId=[{syncTask.SyncTaskId}] JobId=[{jobParameters.JobId}] - ProcessResourceUpload - Failed with non-success status code and WILL NOT be retried");
                    return SyncQueueServiceResult.FailedNoRetry;
                }
            }
            catch (OperationCanceledException)
            {
                // Covers ThrowIfCancellationRequested, the exception thrown above and any derived
                // type such as TaskCanceledException. Rethrowing leaves the cancellation handling
                // to the caller.
                _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessResourceUpload - Operation cancelled");
                throw;
            }
            catch (InvalidOperationException ex) when (ex.Message.Contains("Cannot send the same request message multiple times."))
            {
                // The filter matches by message text, so this handler takes only this one
                // InvalidOperationException. Every other InvalidOperationException goes to the
                // general handler. The result asks for an immediate retry, which builds a new
                // request.
                _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessResourceUpload - Failed with exception but cancellation was requested - SyncTask will be set back to pending for retry: {ex.Message}",
                             ex);

                return SyncQueueServiceResult.FailedShouldRetryNow; // Retry with a new request
            }
            catch (Exception ex)
            {
                // When cancellation has been requested, any failure is reported as cancellation.
                // The original exception is kept as the inner exception.
                if (cancellationToken.IsCancellationRequested)
                {
                    _logger.Warn($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] - ProcessResourceUpload - Failed with exception but cancellation was requested - SyncTask will be set back to pending for retry: {ex.Message}",
                                 ex);

                    throw new OperationCanceledException("ProcessResourceUpload - Failed with exception but cancellation was requested - SyncTask will be set back to pending for retry",
                                                         ex,
                                                         cancellationToken);
                }

                // Unlike HTTP status failures, unexpected exceptions are never marked as not
                // retryable.
                _logger.Warn($"SyncTaskId=[{syncTask.SyncTaskId}] JobId=[{jobParameters.JobId}] - ProcessResourceUpload - Failed with exception and will be retried: {ex.Message}",
                             ex);

                return SyncQueueServiceResult.FailedShouldRetry;
            }
            finally
            {
                // Runs on success, failure results, retries and thrown cancellation alike.
                // Listeners therefore always get a Completed message for this JobInstanceId.
                _eventMessenger.Publish(new SyncUploadMessage
                {
                    JobInstanceId = syncTask.JobInstanceId,
                    MessageType = SyncUploadMessageType.Completed
                });
            }
        }

        #endregion
    }
}
