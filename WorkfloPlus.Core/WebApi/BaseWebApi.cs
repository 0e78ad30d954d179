/*
 * Abstract base for the app's API clients, whose protected helpers share one flow: resolve the
 * endpoint against the current authentication context, build the request, send it through the
 * authenticated handler, and, for helpers that return data, turn the body into a value before the
 * response is disposed. Each helper checks the cancellation token after every await, and an
 * OperationCanceledException raised there passes through the specific catch blocks untouched.
 * Responses are owned here and disposed in finally blocks. The one exception is
 * ReadWebStreamAsync, which hands the open response stream to its caller. The event messenger is
 * the only path by which a failed call reaches the rest of the app beyond the returned result.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Components.Http.Connection;
using Cyriro.Mobile.Services.Support.Http.Request;
using Cyriro.Mobile.Services.Support.Http.Response;
using WorkfloPlus.Core.WebApi.WorkflowFiles;

namespace WorkfloPlus.Core.WebApi
{
    /// <summary>
    /// Base for API clients. Each helper builds the request, sends it through the authenticated
    /// handler and maps connection, web and status-code exceptions to an ApiResult status instead
    /// of throwing. Other exceptions, including cancellation, propagate to the caller, except in
    /// ReadWebFileAsync. A Forbidden status also publishes a forced logout.
    /// </summary>
    public abstract class BaseWebApi
    {
        /// <summary>
        /// Fields are protected so derived API clients can use the same builder, handler and state
        /// directly; each is assigned once in the constructor.
        /// </summary>
        protected readonly IHttpRequestBuilder _httpRequestBuilder;
        protected readonly IHttpResponseMessageProcessor _httpResponseMessageProcessor;
        protected readonly ILogger _logger;
        /// <summary>
        /// Every helper sends through this handler, so token refresh, the single retry after a 401
        /// and the Forbidden signal for an ended session apply to every call made here.
        /// </summary>
        protected readonly IAuthenticatedApiRequestHandler _authenticatedApiRequestHandler;
        /// <summary>
        /// AuthenticationContext is read on each call rather than cached, so relative endpoints
        /// resolve against the service base that is current when the request is made.
        /// </summary>
        protected readonly IAppState _appState;
        /// <summary>
        /// Used only by ReadWebFileAsync, which streams a download to it instead of buffering the
        /// body.
        /// </summary>
        protected readonly IHttpResponseStreamMessageProcessor _httpResponseStreamMessageProcessor;
        /// <summary>
        /// Used only to publish ForceLogoutMessage when a call fails with Forbidden.
        /// </summary>
        protected readonly IEventMessenger _eventMessenger;

        /// <summary>
        /// Stores the dependencies without checks; a null one only surfaces when a helper first
        /// uses it.
        /// </summary>
        protected BaseWebApi(IHttpRequestBuilder httpRequestBuilder,
            IHttpResponseMessageProcessor httpResponseMessageProcessor,
            IAuthenticatedApiRequestHandler authenticatedApiRequestHandler,
            IAppState appState,
            ILogger logger,
            IHttpResponseStreamMessageProcessor httpResponseStreamMessageProcessor,
            IEventMessenger eventMessenger)
        {
            _httpRequestBuilder = httpRequestBuilder;
            _httpResponseMessageProcessor = httpResponseMessageProcessor;
            _authenticatedApiRequestHandler = authenticatedApiRequestHandler;
            _appState = appState;
            _logger = logger;
            _httpResponseStreamMessageProcessor = httpResponseStreamMessageProcessor;
            _eventMessenger = eventMessenger;
        }

        /// <summary>
        /// When UseDynamicUrl is true, endPointUrl must be absolute and is used as given; otherwise
        /// it is resolved against the service base. On success Status is not assigned here, so it
        /// keeps its initial value.
        /// </summary>
        protected async Task<GetApiResult<T>> ReadWebDataAsync<T>(CancellationToken cancellationToken,
            string endPointUrl, bool UseDynamicUrl = false) where T : class
        {
            // Created before the try so that every catch block fills in the same object; on the
            // success path only Result is written.
            var apiResult = new GetApiResult<T>();
            // Declared outside the try so the finally block can dispose it; it stays null if
            // building the URL or the request throws.
            HttpResponseMessage? httpResponseMessage = null;
            
            try
            {
                // new Uri throws UriFormatException for a relative or malformed string, and the
                // catch blocks below don't handle it.
                var url = UseDynamicUrl ? new Uri(endPointUrl) : _appState.AuthenticationContext.BuildServiceUri(endPointUrl);
                // The builder takes the absolute URI as a string, so the resolved Uri is converted
                // back with ToString.
                var requestMessage = _httpRequestBuilder.BuildRequest(url.ToString(), HttpMethod.Get, true);
                
                // No completion option is passed, so the handler's default ResponseContentRead
                // applies, unlike the file download helper.
                httpResponseMessage =
                    await _authenticatedApiRequestHandler.ExecuteAuthenticatedApiRequest(requestMessage, cancellationToken);
                // A cancellation here throws OperationCanceledException, which no catch below
                // handles; the finally block still disposes the response before it propagates.
                cancellationToken.ThrowIfCancellationRequested();
                
                // The body must be fully turned into T here, because the finally block disposes
                // the response.
                apiResult.Result = await _httpResponseMessageProcessor.ProcessResponseAsync<T>(httpResponseMessage);
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (HttpConnectionException ex)
            {
                // The endpoint is logged as the caller passed it, relative or absolute, not as the
                // resolved URL.
                _logger.Error($"HttpConnectionException getting {endPointUrl}", ex);
                // A connection failure is reported as NetworkError with the exception kept, so
                // callers can tell it apart from a server-side status.
                apiResult.Status = ApiResultStatus.NetworkError;
                apiResult.Exception = ex;
            }
            catch (WebException ex)
            {
                _logger.Error($"WebException getting {endPointUrl}", ex);
                apiResult.Status = ApiResultStatus.NetworkError;
                apiResult.Exception = ex;
            }
            catch (InvalidStatusCodeException ex)
            {
                _logger.Error($"InvalidStatusCodeException getting {endPointUrl}", ex);
                // The logout is published before the result is returned, so it happens even if the
                // caller never inspects the status.
                SendLogoutMessageIfForbidden(ex);
                
                // Only this GET helper reports Forbidden as its own status; the other helpers
                // report UnknownError for every status code.
                apiResult.Status = ex.HttpCode == HttpStatusCode.Forbidden
                    ? ApiResultStatus.Forbidden
                    : ApiResultStatus.InvalidStatusCode;
                
                // Keeping the exception lets a caller read the exact HttpCode behind
                // InvalidStatusCode.
                apiResult.Exception = ex;
            }
            finally
            {
                // Null here means the failure happened before the handler returned a response.
                httpResponseMessage?.Dispose();
            }

            // Example: the handler throws InvalidStatusCodeException(Forbidden) after a failed
            // refresh, so a logout is published and this returns Status Forbidden, the exception
            // set, and WasSuccessful false.
            return apiResult;
        }

        /// <summary>
        /// The response body is never read. The result depends only on whether the handler or
        /// dispatcher threw.
        /// </summary>
        protected async Task<ApiResult> PostWebDataAsync(CancellationToken cancellationToken,
            string endPointUrl, object? content = null)
        {
            var apiResult = new ApiResult();
            HttpResponseMessage? httpResponseMessage = null;
            
            try
            {
                // Unlike ReadWebDataAsync there is no dynamic URL option, so endPointUrl is always
                // resolved against the service base.
                var url = _appState.AuthenticationContext.BuildServiceUri(endPointUrl);
                // content is passed to the builder as is, including null, and the builder does the
                // JSON serialization.
                var requestMessage = _httpRequestBuilder.BuildPostRequestWithJsonSerializedContent(url.ToString(), content, true);
                
                httpResponseMessage =
                    await _authenticatedApiRequestHandler.ExecuteAuthenticatedApiRequest(requestMessage, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (HttpConnectionException ex)
            {
                _logger.Error($"HttpConnectionException posting {endPointUrl}", ex);
                apiResult.Status = ApiResultStatus.NetworkError;
                apiResult.Exception = ex;
            }
            catch (WebException ex)
            {
                _logger.Error($"WebException posting {endPointUrl}", ex);
                apiResult.Status = ApiResultStatus.NetworkError;
                apiResult.Exception = ex;
            }
            catch (InvalidStatusCodeException ex)
            {
                _logger.Error($"InvalidStatusCodeException posting {endPointUrl}", ex);
                SendLogoutMessageIfForbidden(ex);
                
                // Every status code is reported as UnknownError here, including Forbidden, so a
                // caller that needs the code reads it from Exception.
                apiResult.Status = ApiResultStatus.UnknownError;
                
                apiResult.Exception = ex;
            }
            finally
            {
                // No body is read, so the response can be disposed as soon as the call returns.
                httpResponseMessage?.Dispose();
            }

            return apiResult;
        }
        
        /// <summary>
        /// Same flow as the non-generic POST, but the response body is turned into T before the
        /// response is disposed.
        /// </summary>
        protected async Task<GetApiResult<T>> PostWebDataAsync<T>(CancellationToken cancellationToken,
            string endPointUrl, object? content = null) where T : class
        {
            // GetApiResult<T> carries the deserialized body in Result; it stays unset on every
            // failure path.
            var apiResult = new GetApiResult<T>();
            HttpResponseMessage? httpResponseMessage = null;
            
            try
            {
                var url = _appState.AuthenticationContext.BuildServiceUri(endPointUrl);
                var requestMessage = _httpRequestBuilder.BuildPostRequestWithJsonSerializedContent(url.ToString(), content, true);
                
                httpResponseMessage =
                    await _authenticatedApiRequestHandler.ExecuteAuthenticatedApiRequest(requestMessage, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                
                // Deserialization must finish here because the finally block below disposes the
                // response.
                apiResult.Result = await _httpResponseMessageProcessor.ProcessResponseAsync<T>(httpResponseMessage);
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (HttpConnectionException ex)
            {
                _logger.Error($"HttpConnectionException posting {endPointUrl}", ex);
                apiResult.Status = ApiResultStatus.NetworkError;
                apiResult.Exception = ex;
            }
            catch (WebException ex)
            {
                _logger.Error($"WebException posting {endPointUrl}", ex);
                apiResult.Status = ApiResultStatus.NetworkError;
                apiResult.Exception = ex;
            }
            catch (InvalidStatusCodeException ex)
            {
                _logger.Error($"InvalidStatusCodeException posting {endPointUrl}", ex);

                SendLogoutMessageIfForbidden(ex);
                // Forbidden still reads as UnknownError in the status, although the logout above
                // has already been published.
                apiResult.Status = ApiResultStatus.UnknownError;

                apiResult.Exception = ex;
            }
            finally
            {
                httpResponseMessage?.Dispose();
            }

            return apiResult;
        }

        /// <summary>
        /// No body is read, and success is judged only by whether the handler threw.
        /// </summary>
        protected async Task<ApiResult> PutWebDataAsync(CancellationToken cancellationToken,
            string endPointUrl, object? content = null)
        {
            var apiResult = new ApiResult();
            HttpResponseMessage? httpResponseMessage = null;
            
            try
            {
                var url = _appState.AuthenticationContext.BuildServiceUri(endPointUrl);
                var requestMessage = _httpRequestBuilder.BuildPostRequestWithJsonSerializedContent(url.ToString(), content, true);
                // Reuses the JSON POST builder and then switches the method, so PUT carries the
                // same serialized body and headers.
                requestMessage.Method = HttpMethod.Put;
                
                httpResponseMessage =
                    await _authenticatedApiRequestHandler.ExecuteAuthenticatedApiRequest(requestMessage, cancellationToken);
                // Checked after the send, so a PUT that completed on the server can still surface
                // as a cancellation to the caller.
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (HttpConnectionException ex)
            {
                _logger.Error($"HttpConnectionException putting {endPointUrl}", ex);
                apiResult.Status = ApiResultStatus.NetworkError;
                apiResult.Exception = ex;
            }
            catch (WebException ex)
            {
                _logger.Error($"WebException posting {endPointUrl}", ex);
                apiResult.Status = ApiResultStatus.NetworkError;
                apiResult.Exception = ex;
            }
            catch (InvalidStatusCodeException ex)
            {
                _logger.Error($"InvalidStatusCodeException posting {endPointUrl}", ex);

                SendLogoutMessageIfForbidden(ex);
                apiResult.Status = ApiResultStatus.UnknownError;

                apiResult.Exception = ex;
            }
            finally
            {
                httpResponseMessage?.Dispose();
            }

            return apiResult;
        }

        /// <summary>
        /// Built with BuildRequest rather than the JSON builder, so a DELETE carries no body.
        /// </summary>
        protected async Task<ApiResult> DeleteWebDataAsync(CancellationToken cancellationToken,
            string endPointUrl)
        {
            var apiResult = new ApiResult();
            HttpResponseMessage? httpResponseMessage = null;
            
            try
            {
                var url = _appState.AuthenticationContext.BuildServiceUri(endPointUrl);
                // The third argument matches the other helpers and is passed the same way for
                // every method.
                var requestMessage = _httpRequestBuilder.BuildRequest(url.ToString(), HttpMethod.Delete, true);
                
                httpResponseMessage =
                    await _authenticatedApiRequestHandler.ExecuteAuthenticatedApiRequest(requestMessage, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (HttpConnectionException ex)
            {
                _logger.Error($"HttpConnectionException posting {endPointUrl}", ex);
                apiResult.Status = ApiResultStatus.NetworkError;
                apiResult.Exception = ex;
            }
            catch (WebException ex)
            {
                _logger.Error($"WebException posting {endPointUrl}", ex);
                apiResult.Status = ApiResultStatus.NetworkError;
                apiResult.Exception = ex;
            }
            catch (InvalidStatusCodeException ex)
            {
                _logger.Error($"InvalidStatusCodeException posting {endPointUrl}", ex);

                SendLogoutMessageIfForbidden(ex);
                apiResult.Status = ApiResultStatus.UnknownError;

                apiResult.Exception = ex;
            }
            finally
            {
                httpResponseMessage?.Dispose();
            }

            return apiResult;
        }
        
        /// <summary>
        /// On success the returned stream reads from the live response, and the caller then owns
        /// it.
        /// </summary>
        protected async Task<GetApiResult<Stream>> ReadWebStreamAsync(CancellationToken cancellationToken,
            string endPointUrl)
        {
            // The result type is Stream, so on success Result is the open response body rather
            // than a parsed value.
            var apiResult = new GetApiResult<Stream>();
            HttpResponseMessage? httpResponseMessage = null;
            
            try
            {
                var url = _appState.AuthenticationContext.BuildServiceUri(endPointUrl);
                var requestMessage = _httpRequestBuilder.BuildRequest(url.ToString(), HttpMethod.Get, true);
                
                // Uses the handler's default completion option, unlike ReadWebFileAsync.
                httpResponseMessage =
                    await _authenticatedApiRequestHandler.ExecuteAuthenticatedApiRequest(requestMessage, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                // A non-success status that the handler returned without throwing leaves Result
                // null and reports UnknownError.
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    // Once this is set, the finally block leaves the response undisposed, and the
                    // caller must dispose the stream when done.
                    apiResult.Result = await httpResponseMessage.Content.ReadAsStreamAsync();
                }
                else
                {
                    apiResult.Status = ApiResultStatus.UnknownError;
                }
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (HttpConnectionException ex)
            {
                _logger.Error($"HttpConnectionException getting {endPointUrl}", ex);
                apiResult.Status = ApiResultStatus.NetworkError;
                apiResult.Exception = ex;
            }
            catch (WebException ex)
            {
                _logger.Error($"WebException getting {endPointUrl}", ex);
                apiResult.Status = ApiResultStatus.NetworkError;
                apiResult.Exception = ex;
            }
            catch (InvalidStatusCodeException ex)
            {
                _logger.Error($"InvalidStatusCodeException getting {endPointUrl}", ex);
                SendLogoutMessageIfForbidden(ex);
                
                // Forbidden and every other status code both map to UnknownError here, with the
                // code kept in Exception.
                apiResult.Status = ApiResultStatus.UnknownError;
                
                apiResult.Exception = ex;
            }
            finally
            {
                // The response is disposed only when no stream was handed out, since disposing it
                // would break the stream the caller is reading.
                if (apiResult.Result == null)
                {
                    // Runs for every failure path and for a non-success status, none of which set
                    // Result.
                    httpResponseMessage?.Dispose();
                }
            }

            return apiResult;
        }

        /// <summary>
        /// Calls read web file async
        /// </summary>
        /// <returns>If the call was a success or not</returns>
        public async Task<GetApiResult<bool>> ReadWebFileAsync(CancellationToken cancellationToken,
          string endPointUrl, Guid jobId, Guid versionId)
        {
            // Result is set to true only on the success path; every failure leaves it unassigned.
            var apiResult = new GetApiResult<bool>();
            HttpResponseMessage? httpResponseMessage = null;
            
            try
            {
                // Public, unlike the other helpers, so it can be called on an API instance
                // directly.
                var url = _appState.AuthenticationContext.BuildServiceUri(endPointUrl);
                var requestMessage = _httpRequestBuilder.BuildRequest(url.ToString(), HttpMethod.Get, true);
                
                // Completes after the headers arrive, so the body is streamed to the processor
                // instead of being buffered in memory first.
                httpResponseMessage =
                    await _authenticatedApiRequestHandler.ExecuteAuthenticatedApiRequest(requestMessage, cancellationToken, HttpCompletionOption.ResponseHeadersRead);
                cancellationToken.ThrowIfCancellationRequested();
                
                // jobId and versionId are passed through to the stream processor, which decides
                // what is done with the downloaded content.
                await _httpResponseStreamMessageProcessor.ProcessFileDownloadResponseAsync(httpResponseMessage, cancellationToken, jobId, versionId);
                cancellationToken.ThrowIfCancellationRequested();

                // Unlike the other helpers, this one sets Done explicitly. Result is true only
                // when the stream processor finished without throwing.
                apiResult.Status = ApiResultStatus.Done;
                // Together with Done this gives callers a single flag, since the download itself
                // is not returned.
                apiResult.Result = true;
            }
            catch (HttpConnectionException ex)
            {
                // Same mapping as the other helpers, so a dropped connection mid-download is a
                // NetworkError.
                _logger.Error($"HttpConnectionException getting {endPointUrl}", ex);
                apiResult.Status = ApiResultStatus.NetworkError;
                apiResult.Exception = ex;
            }
            catch (WebException ex)
            {
                _logger.Error($"WebException getting {endPointUrl}", ex);
                apiResult.Status = ApiResultStatus.NetworkError;
                apiResult.Exception = ex;
            }
            catch (InvalidStatusCodeException ex)
            {
                _logger.Error($"InvalidStatusCodeException getting {endPointUrl}", ex);
                SendLogoutMessageIfForbidden(ex);
                
                // Forbidden still publishes the logout but is reported as UnknownError.
                apiResult.Status = ApiResultStatus.UnknownError;
                
                apiResult.Exception = ex;
            }
            catch (Exception ex)
            {
                // This catch-all also takes the OperationCanceledException thrown by the
                // cancellation checks above, so cancelling a download returns UnknownError instead
                // of throwing. Failures from the stream processor land here too.
                _logger.Error($"Exception getting {endPointUrl}",ex);
                apiResult.Status = ApiResultStatus.UnknownError;
                apiResult.Exception = ex;
            }
            finally
            {
                // Disposed only here, after the processor has finished reading, since the body was
                // streamed from the live response.
                httpResponseMessage?.Dispose();
            }
            
            // Unlike the other helpers, this method only lets a failure escape if it occurs
            // outside the try block.
            return apiResult;
        }
        
        /// <summary>
        /// The handler signals a failed refresh or a second 401 as Forbidden, so this ends the
        /// session with SessionExpired set. Other status codes are only reported in the result.
        /// </summary>
        private void SendLogoutMessageIfForbidden(InvalidStatusCodeException ex)
        {
            // Only Forbidden ends the session; for example, a 404 raised as
            // InvalidStatusCodeException publishes nothing and is only reported in the result.
            if (ex.HttpCode == HttpStatusCode.Forbidden)
            {
                // SessionExpired is set to true for every Forbidden, so the subscriber treats each
                // one as an expired session.
                _eventMessenger.Publish(new ForceLogoutMessage() { Reason = "A 403 status code was returned from the web api", SessionExpired = true });
            }
        }
    }
}
