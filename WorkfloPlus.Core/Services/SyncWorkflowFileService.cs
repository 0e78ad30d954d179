using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Models.Download;
using WorkfloPlus.Core.WebApi.WorkflowFiles;
using Exception = Cyriro.Mobile.Application.Support.Error.Exception;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// A workflow version is downloaded as a zip named after its version id in external storage
    /// (where WorkflowFileStreamProcessing and the download service put it) and unpacked into the
    /// job's workflow folder, "{jobId}/{versionId}", which then holds the procedure file (.kpc)
    /// and its assets.
    /// </summary>
    public class SyncWorkflowFileService : ISyncWorkflowFileService
    {
        public const string ProcedureFileExtension = ".kpc";

        /// <summary>
        /// One lock per version, shared by all instances, so a version is unpacked once at a time.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, object> ProcessingLocks = new ConcurrentDictionary<Guid, object>();

        private readonly IDownloadService _downloadService;
        private readonly IStorageProvider<Stream> _storageProvider;
        private readonly IJobService _jobService;
        private readonly IWorkflowFileMessaging _workflowFileMessaging;
        private readonly ILogger _logger;

        public SyncWorkflowFileService(IDownloadService downloadService, IStorageProvider<Stream> storageProvider,
            IJobService jobService, IWorkflowFileMessaging workflowFileMessaging, ILogger logger)
        {
            _downloadService = downloadService;
            _storageProvider = storageProvider;
            _jobService = jobService;
            _workflowFileMessaging = workflowFileMessaging;
            _logger = logger;
        }

        /// <summary>
        /// On success the zip is removed. A zip that holds no procedure file or cannot be unpacked
        /// is removed too, so it can be downloaded again; a cancelled run keeps it.
        /// </summary>
        public bool ProcessDownloadedFile(Guid jobId, Guid versionId, CancellationToken cancellationToken)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobId, nameof(jobId));
            Exception.Throw.IfNullOrEmptyGuid(versionId, nameof(versionId));

            lock (ProcessingLocks.GetOrAdd(versionId, _ => new object()))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                var zipPath = GetWorkflowZipPath(versionId);
                if (!_storageProvider.CheckFileExists(zipPath))
                {
                    // An earlier call may already have unpacked it.
                    if (WorkflowFileExists(jobId, versionId))
                    {
                        return true;
                    }

                    _logger.Error($"No downloaded workflow file for JobId=[{jobId}] VersionId=[{versionId}]");
                    _workflowFileMessaging.PublishFileProcessingMessage(jobId, versionId, true, true);
                    return false;
                }

                var folderPath = GetWorkflowFolderPath(jobId, versionId);
                _workflowFileMessaging.PublishFileProcessingMessage(jobId, versionId, false, false);
                try
                {
                    EmptyFolder(folderPath);
                    var unpacked = _storageProvider.DecompressFileToFolder(zipPath, folderPath, cancellationToken);
                    if (unpacked && WorkflowFileExists(jobId, versionId))
                    {
                        _storageProvider.DeleteFile(zipPath);
                        _logger.Info($"Workflow file unpacked for JobId=[{jobId}] VersionId=[{versionId}]");
                        _workflowFileMessaging.PublishFileProcessingMessage(jobId, versionId, true, false);
                        return true;
                    }

                    _logger.Error($"Workflow file for JobId=[{jobId}] VersionId=[{versionId}] could not be unpacked or holds no procedure file");
                    EmptyFolder(folderPath);
                    _storageProvider.DeleteFile(zipPath);
                }
                catch (OperationCanceledException)
                {
                    _logger.Info($"Processing of workflow file for JobId=[{jobId}] VersionId=[{versionId}] was cancelled");
                    EmptyFolder(folderPath);
                    return false;
                }
                catch (System.Exception e)
                {
                    _logger.Error($"Error processing workflow file for JobId=[{jobId}] VersionId=[{versionId}]", e);
                }

                _workflowFileMessaging.PublishFileProcessingMessage(jobId, versionId, true, true);
                return false;
            }
        }

        public async Task DownloadAsync(Guid jobId, Guid jobVersionId)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobId, nameof(jobId));
            Exception.Throw.IfNullOrEmptyGuid(jobVersionId, nameof(jobVersionId));

            // Queueing twice would download the same version twice.
            if (await _downloadService.IsDownloadingAsync(jobId, jobVersionId))
            {
                return;
            }

            await _downloadService.QueueDownloadAsync(DownloadTaskType.Job, jobId, jobVersionId, CancellationToken.None);
        }

        /// <summary>
        /// Also removes a partly written zip, so the version counts as not downloaded.
        /// </summary>
        public async Task<bool> CancelAsync(Guid jobId, Guid jobVersionId)
        {
            var cancelled = await _downloadService.CancelJobDownloadsAsync(jobId, jobVersionId);

            var zipPath = GetWorkflowZipPath(jobVersionId);
            if (_storageProvider.CheckFileExists(zipPath))
            {
                _storageProvider.DeleteFile(zipPath);
            }

            return cancelled;
        }

        public Task<bool> IsDownloadingAsync(Guid jobId, Guid jobVersionId)
        {
            return _downloadService.IsDownloadingAsync(jobId, jobVersionId);
        }

        public bool WorkflowFileExists(Guid jobId, Guid jobVersionId)
        {
            return FindProcedureFile(GetWorkflowFolderPath(jobId, jobVersionId)) != null;
        }

        /// <summary>
        /// Without an unpacked procedure file this is the path it would have, which does not
        /// exist, so loading it gives no procedure rather than an error.
        /// </summary>
        public string GetWorkflowXmlFilePath(Guid jobId, Guid versionId)
        {
            var folderPath = GetWorkflowFolderPath(jobId, versionId);
            return FindProcedureFile(folderPath) ?? Path.Combine(folderPath, versionId + ProcedureFileExtension);
        }

        public bool WorkflowZipExists(Guid jobVersionId)
        {
            return _storageProvider.CheckFileExists(GetWorkflowZipPath(jobVersionId));
        }

        private string GetWorkflowFolderPath(Guid jobId, Guid versionId)
        {
            return _jobService.GetWorkflowFilePath(Paths.GetWorkflowVersionFolderName(jobId, versionId));
        }

        private string GetWorkflowZipPath(Guid versionId)
        {
            return _storageProvider.GetPath(true, versionId.ToString());
        }

        /// <summary>
        /// The extension is matched ignoring case; with several files the first by name is taken.
        /// </summary>
        private string FindProcedureFile(string folderPath)
        {
            return _storageProvider.FindFiles(folderPath, "*")
                .Where(path => string.Equals(Path.GetExtension(path), ProcedureFileExtension, StringComparison.OrdinalIgnoreCase))
                .OrderBy(path => path, StringComparer.Ordinal)
                .FirstOrDefault();
        }

        /// <summary>
        /// A failure is only logged; unpacking overwrites files of the same name anyway.
        /// </summary>
        private void EmptyFolder(string folderPath)
        {
            try
            {
                if (_storageProvider.CheckFolderExists(folderPath))
                {
                    _storageProvider.DeleteFolder(folderPath);
                }
            }
            catch (System.Exception e)
            {
                _logger.Warn($"Unable to empty workflow folder {folderPath}", e);
            }
        }
    }
}
