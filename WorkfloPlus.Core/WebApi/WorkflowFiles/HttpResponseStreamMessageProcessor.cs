/*
 * Turns a workflow file download response into a saved file. It checks cancellation, both ids and
 * the response, reads a total size from the Content-Length header when that parses as an int, and
 * passes the content stream to IWorkflowFileStreamProcessing. Any failure is logged, announced
 * through IWorkflowFileMessaging as a cancellation or an error, and then rethrown, so callers
 * still see the exception.
 */
namespace WorkfloPlus.Core.WebApi.WorkflowFiles
{
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using Cyriro.Mobile.Application.Support.Error;
    using Cyriro.Mobile.Application.Support.Logging;
    using Cyriro.Mobile.Services.Support.Http.Parser;
    using Cyriro.Mobile.Application.Support.InternalExceptions;
    using Exception = Cyriro.Mobile.Application.Support.Error.Exception;

    public class HttpResponseStreamMessageProcessor : IHttpResponseStreamMessageProcessor
    {
        private readonly IHttpParser _httpParser;

        private readonly IWorkflowFileStreamProcessing _fileStreamProcessing;

        private readonly IWorkflowFileMessaging _workflowFileMessaging;

        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpResponseStreamMessageProcessor"/> class.
        /// </summary>
        /// <param name="httpParser">The http response parser</param>
        /// <param name="fileStreamProcessing">The processor of the binary stream</param>
        /// <param name="workflowFileMessaging">The messaging for file processing updates.</param>
        public HttpResponseStreamMessageProcessor(
            IHttpParser httpParser,
            IWorkflowFileStreamProcessing fileStreamProcessing,
            IWorkflowFileMessaging workflowFileMessaging,
            ILogger logger)
        {
            _httpParser = httpParser;
            _fileStreamProcessing = fileStreamProcessing;
            _workflowFileMessaging = workflowFileMessaging;
            _logger = logger;
        }

        public async Task ProcessFileDownloadResponseAsync(
            HttpResponseMessage httpResponseMessage,
            CancellationToken token,
            Guid jobId,
            Guid versionId)
        {
            // This stays null when the header is missing or won't parse, and the stream processor
            // then tries the stream length itself.
            int? totalSize = null;
            try
            {
                // Checking first means an already-cancelled token never reaches validation or
                // reading, and it ends up in the cancellation catch below.
                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                }

                // Empty ids and a null response or content fail here and fall into the general
                // catch.
                Exception.Throw.IfNullOrEmptyGuid(versionId, nameof(versionId));
                Exception.Throw.IfNullOrEmptyGuid(jobId, nameof(jobId));
                Exception.Throw.IfNull(httpResponseMessage, nameof(httpResponseMessage));
                Exception.Throw.IfNull(httpResponseMessage.Content, nameof(httpResponseMessage));

                // A non-success response is turned into an exception, so the general catch reports
                // it as a download error.
                if (!_httpParser.IsValidResponse(httpResponseMessage))
                {
                    throw new InvalidStatusCodeException(httpResponseMessage);
                }

                // The response message is disposed once the content stream has been processed,
                // including when processing throws.
                using (var httpInitialResponse = httpResponseMessage)
                {
                    // Matches the header name exactly; a value too large for an int fails TryParse
                    // and leaves the size unknown.
                    var contentLengthHeader = httpInitialResponse.Content.Headers.FirstOrDefault(h => h.Key.Equals("Content-Length"));
                    var headerString = contentLengthHeader.Value?.FirstOrDefault();
                    if (headerString != null && int.TryParse(headerString, out var length))
                    {
                        totalSize = length;
                    }

                    using (var responseStream = await httpInitialResponse.Content.ReadAsStreamAsync())
                    {
                        // The token goes along, so the cancellation checks in the read loop also
                        // end up in the catch below.
                        await _fileStreamProcessing.ProcessStream(responseStream, token, jobId, versionId, totalSize);
                    }

                    return;
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Info($"Download of version {versionId} was cancelled");
                _workflowFileMessaging.PublishDownloadCancelledMessage(jobId, versionId);

                throw;
            }
            catch (System.Exception ex)
            {
                _logger.Error(nameof(ProcessFileDownloadResponseAsync), ex);
                _workflowFileMessaging.PublishDownloadException(jobId, versionId, ex);

                throw;
            }
        }
    }
}
