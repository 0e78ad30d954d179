/*
 * Exception for an HTTP call that failed on its status code: it keeps the status code and, when
 * given, the response body text and a parsed error model for callers to inspect.
 */
using System;
using System.Net;
using System.Net.Http;
using Cyriro.Mobile.Models;

namespace Cyriro.Mobile.Application.Support.InternalExceptions
{
    public class InvalidStatusCodeException : Exception
    {
        public HttpStatusCode HttpCode { get; }
        public string Content { get; }
        public HttpErrorResponse HttpErrorResponse { get; }

        public InvalidStatusCodeException(HttpResponseMessage httpResponseMessage, HttpErrorResponse httpErrorResponse = null)
        {
            if (httpResponseMessage != null)
            {
                HttpCode = httpResponseMessage.StatusCode;
                // Reading .Result blocks until the body has been read; if the response has no
                // Content, the Content property stays null.
                Content = httpResponseMessage.Content?.ReadAsStringAsync().Result;
            }

            if (httpErrorResponse != null)
            {
                HttpErrorResponse = httpErrorResponse;
            }
        }

        /// <summary>
        /// Only the code is set here, so Content and HttpErrorResponse stay null.
        /// </summary>
        public InvalidStatusCodeException(HttpStatusCode httpStatusCode)
        {
            HttpCode = httpStatusCode;
        }
    }
}
