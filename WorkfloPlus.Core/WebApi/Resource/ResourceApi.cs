/*
 * Uploads one block of a file to the resources endpoint as an authenticated multipart form POST.
 * All parameters are validated first, so bad input throws before any request is built. The block's
 * inclusive byte range and the file's total size go in a content range header. Block count,
 * content type, name, extension and both hashes go as form fields. The outcome is mapped to a
 * GetApiResult<bool>: Done with true on a success status, NetworkError on connection or web
 * exceptions, and UnknownError on any other status. Other exceptions, cancellation among them,
 * reach the caller.
 */
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Components.Http.Connection;
using Cyriro.Mobile.Services.Support.Http.Model;
using Cyriro.Mobile.Services.Support.Http.Request;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.WebApi.Resource
{
    public class ResourceApi : IResourceApi
    {
        /// <summary>
        /// {0} takes the resource Guid.
        /// </summary>
        private const string ApiEndpointResource = "/resources/v1/{0}";

        private readonly IAppState _appState;
        private readonly IHttpRequestBuilder _httpRequestBuilder;
        private readonly IAuthenticatedApiRequestHandler _authenticatedApiRequestHandler;

        private readonly ILogger _logger;

        public ResourceApi(IAppState appState,
            IHttpRequestBuilder httpRequestBuilder,
            IAuthenticatedApiRequestHandler authenticatedApiRequestHandler,
            ILogger logger)
        {
            _appState = appState;
            _httpRequestBuilder = httpRequestBuilder;
            _authenticatedApiRequestHandler = authenticatedApiRequestHandler;
            _logger = logger;
        }

        /// <summary>
        /// blockNumber is only validated and is not sent; the server learns the block's position
        /// from the byte range. bytesTo is inclusive.
        /// </summary>
        public async Task<GetApiResult<bool>> UploadResourceBlockAsync(Guid resourceId, long bytesFrom, long bytesTo, byte[] blockData, string blockHash,
            long blockNumber, long blocksTotal, long fileBytesTotal, string fileHash, string fileContentType, string fileName, string fileExtension, CancellationToken cancellationToken)
        {
            ValidateUploadResourceBlockParameters(resourceId, bytesFrom, bytesTo, blockData, blockHash, blockNumber, blocksTotal,
                fileBytesTotal, fileHash, fileContentType, fileName, fileExtension);

            // Starts with default values; Result and Status are set only in the branches below.
            GetApiResult<bool> result = new GetApiResult<bool>();
            var endpoint = string.Format(ApiEndpointResource, resourceId);
            var uri = _appState.AuthenticationContext.BuildServiceUri(endpoint);

            // Inclusive range, e.g. the middle block of a 2500-byte file in 1000-byte blocks is
            // 1000 to 1999 of 2500.
            var fileRange = new ContentRangeHeader { RangeStart = bytesFrom, RangeEnd = bytesTo, FullSize = fileBytesTotal };
            var keyValuePairList = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("BlockCount", blocksTotal.ToString()),
                new KeyValuePair<string, string>("FileContentType", fileContentType),
                new KeyValuePair<string, string>("FileExtension", fileExtension),
                new KeyValuePair<string, string>("FileName", fileName),
                new KeyValuePair<string, string>("BlockHash", blockHash),
                new KeyValuePair<string, string>("FileHash", fileHash)
            };
            var httpRequestMessage = _httpRequestBuilder.BuildRequestWithMultipartFormData(uri.ToString(), HttpMethod.Post, blockData,
                "7afefa1c-4f5d-4eef-8ecf-6718eb729d58", fileRange, keyValuePairList);
            HttpResponseMessage response = null;
            try
            {
                // ResponseContentRead means the call completes only after the whole response body
                // has been read.
                response = await _authenticatedApiRequestHandler.ExecuteAuthenticatedApiRequest(httpRequestMessage, cancellationToken, HttpCompletionOption.ResponseContentRead);

                // A cancellation after the response arrives throws OperationCanceledException,
                // which no catch below handles. The finally block still disposes the response.
                cancellationToken.ThrowIfCancellationRequested();

                if (response.IsSuccessStatusCode)
                {
                    result.Result = true;
                    result.Status = ApiResultStatus.Done;
                }
                else
                {
                    // Thrown so that the catch below logs it and maps it to UnknownError with the
                    // other failures.
                    throw new InvalidStatusCodeException(response);
                }
            }
            catch (HttpConnectionException httpConnectionException)
            {
                _logger.Error("HttpConnectionException uploading resource", httpConnectionException);
                result.Status = ApiResultStatus.NetworkError;
                result.Exception = httpConnectionException;
            }
            catch (WebException webException)
            {
                _logger.Error("WebException uploading resource", webException);
                result.Status = ApiResultStatus.NetworkError;
                result.Exception = webException;
            }
            catch (InvalidStatusCodeException invalidStatusCodeException)
            {
                _logger.Error("InvalidStatusCodeException uploading resource", invalidStatusCodeException);
                result.Status = ApiResultStatus.UnknownError;
                result.Exception = invalidStatusCodeException;
            }
            finally
            {
                // Null when the request threw before a response was assigned.
                response?.Dispose();
            }

            return result;
        }

        /// <summary>
        /// For a 2500-byte file in 3 blocks: block 1 is 0–999, block 2 is 1000–1999, block 3 is
        /// 2000–2499. Only the first and last blocks are checked against the file's edges. Middle
        /// blocks are not checked for gaps or overlap.
        /// </summary>
        private void ValidateUploadResourceBlockParameters(Guid resourceId, long bytesFrom, long bytesTo, byte[] blockData, string blockHash,
            long blockNumber, long blocksTotal, long fileBytesTotal, string fileHash, string fileContentType, string fileName, string fileExtension)
        {
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfNullOrEmptyGuid(resourceId, nameof(resourceId));
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfConditionTrue(bytesFrom < 0, nameof(bytesFrom), $"Parameter {nameof(bytesFrom)} must greater or equal to zero");
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfConditionTrue(bytesTo < bytesFrom, nameof(bytesTo), $"Parameter {nameof(bytesTo)} must be greater than or equal to {nameof(bytesFrom)}");
            // Must run before the length check, which reads blockData.Length.
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfNull(blockData, nameof(blockData));
            // The range is inclusive, so 0 to 999 needs exactly 1000 bytes.
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfConditionTrue(blockData.Length != bytesTo - bytesFrom + 1, nameof(blockData), $"Parameter {nameof(blockData)} length does not match expected number of bytes");
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfNullOrEmpty(blockHash, nameof(blockHash));
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfConditionTrue(blockNumber < 1, nameof(blockNumber), $"Parameter {nameof(blockNumber)} must greater than zero");
            // Together with the check above, this also rejects any blocksTotal below one.
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfConditionTrue(blockNumber > blocksTotal, nameof(blockNumber), $"Parameter {nameof(blockNumber)} cannot be greated than {nameof(blocksTotal)}");
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfConditionTrue(fileBytesTotal < 1, nameof(fileBytesTotal), $"Parameter {nameof(fileBytesTotal)} must be greater or equal to one");
            // The last valid byte index is fileBytesTotal minus one.
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfConditionTrue(bytesTo >= fileBytesTotal, nameof(bytesTo), $"Parameter {nameof(bytesTo)} must be less than {nameof(fileBytesTotal)}");
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfNullOrEmpty(fileHash, nameof(fileHash));
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfNullOrEmpty(fileContentType, nameof(fileContentType));
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfNullOrEmpty(fileName, nameof(fileName));
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfNullOrEmpty(fileExtension, nameof(fileExtension));
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfConditionTrue((blockNumber == 1 && bytesFrom != 0), nameof(bytesFrom), "First block must have bytesFrom equal to zero");
            // For a single-block file both edge checks apply, so that block must span the whole
            // file.
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfConditionTrue((blockNumber == blocksTotal && bytesTo != fileBytesTotal - 1), nameof(bytesTo), "Last block must have byteTo equal to fileBytesTotal minus one");
        }
    }
}
