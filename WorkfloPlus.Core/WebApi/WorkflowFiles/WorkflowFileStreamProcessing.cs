/*
 * Copies a download stream into a file named after the version id and reports progress along the
 * way. It works out the total size (from the caller, or from the stream length if it can),
 * publishes a start message, replaces any existing file, and then reads in chunks until the stream
 * ends, appending each chunk through the storage provider. Progress messages go out only when a
 * known total shows a gain of more than one point. The finish message follows only if the loop
 * ends normally; exceptions propagate to the caller.
 */
namespace WorkfloPlus.Core.WebApi.WorkflowFiles
{
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System;
    using Cyriro.Mobile.Application.Support.Error;
    using Cyriro.Mobile.Application.Support.Logging;
    using Cyriro.Mobile.Components.StorageProvider;
    using Exception = Cyriro.Mobile.Application.Support.Error.Exception;

    public class WorkflowFileStreamProcessing : IWorkflowFileStreamProcessing
    {
        /// <summary>
        /// This is the size of each chunk read, in bytes.
        /// </summary>
        private const int BufferSize = 81920;

        /// <summary>
        /// This text is logged when the stream length can't be read.
        /// </summary>
        private const string StreamExceptionText = "Getting stream size exception";

        private readonly ILogger _logger;

        private readonly IStorageProvider<Stream> _storageProvider;

        private readonly IWorkflowFileMessaging _workflowFileMessaging;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowFileStreamProcessing"/> class.
        /// </summary>
        /// <param name="logger">The logger</param>
        /// <param name="storageProvider">The interface for saving the received stream to device filesystem</param>
        /// <param name="workflowFileMessaging">The messaging for file processing updates</param>
        public WorkflowFileStreamProcessing(ILogger logger, IStorageProvider<Stream> storageProvider, IWorkflowFileMessaging workflowFileMessaging)
        {
            _logger = logger;
            _storageProvider = storageProvider;
            _workflowFileMessaging = workflowFileMessaging;
        }

        /// <inheritdoc/>
        public async Task ProcessStream(
            Stream responseStream,
            CancellationToken token,
            Guid jobId,
            Guid versionId,
            int? totalSize)
        {
            Exception.Throw.IfNull(responseStream, nameof(responseStream));
            Exception.Throw.IfNullOrEmptyGuid(jobId, nameof(jobId));
            Exception.Throw.IfNullOrEmptyGuid(versionId, nameof(versionId));

            // Running count of bytes written, used as the numerator for progress.
            var offset = 0;
            var responseBuffer = new byte[BufferSize];

            // Starts above zero so the loop runs at least once; it becomes 0 when the stream
            // reports its end.
            int read = 1;

            if (!totalSize.HasValue)
            {
                try
                {
                    // Streams that aren't seekable throw here; the error is logged and the size
                    // stays unknown, so no progress messages are sent.
                    totalSize = (int)responseStream.Length;
                }
                catch (System.Exception e)
                {
                    _logger.Error(StreamExceptionText, e);
                }
            }

            _workflowFileMessaging.PublishDownloadStartedMessage(jobId, versionId);
            // The file is named after the version id, so a repeat download of the same version
            // overwrites the earlier file.
            var filePath = _storageProvider.GetPath(true, versionId.ToString());
            if (_storageProvider.CheckFileExists(filePath))
            {
                _storageProvider.DeleteFile(filePath);
            }

            var percentageComplete = 0;
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                while (read > 0)
                {
                    if (token.IsCancellationRequested)
                    {
                        token.ThrowIfCancellationRequested();
                    }

                    // A read can return fewer bytes than the buffer holds, so only the first read
                    // bytes are appended.
                    read = await responseStream.ReadAsync(responseBuffer, 0, responseBuffer.Length, token);

                    if (read > 0)
                    {
                        // ReSharper disable once MethodSupportsCancellation
                        await _storageProvider.AppendBytesToFile(stream, responseBuffer, 0, read, filePath);
                        offset = offset + read;

                        if (totalSize != null)
                        {
                            // Worked example: a 409600-byte total read in 81920-byte chunks gives
                            // 20, 40, 60, 80 and 100 percent, and each of these is published.
                            var progression = offset * 100f / totalSize.Value;

                            // A message is skipped unless progress beats the last published value
                            // by more than one point; with small chunks of a large file this
                            // publishes about once per percent.
                            if (!(progression > percentageComplete + 1))
                            {
                                continue;
                            }

                            percentageComplete = (int)progression;
                            _logger.Debug(string.Format("{0} Downloaded;  {1} bytes added to the file {2}", offset, read, filePath));

                            _workflowFileMessaging.PublishDownloadProgressMessage(jobId, versionId, percentageComplete);
                        }
                    }
                }
            }

            // Sent only after the stream reports its end, with the last published percentage; a
            // cancel or error leaves this out.
            _workflowFileMessaging.PublishDownloadFinishedMessage(jobId, versionId, percentageComplete);
        }
    }
}
