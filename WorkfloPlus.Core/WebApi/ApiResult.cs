/*
 * Holds the status of a web API call and an optional exception; success means the status is
 * exactly Done.
 */
using System;

namespace WorkfloPlus.Core.WebApi
{
    public class ApiResult
    {
        public ApiResultStatus Status { get; set; }
        public bool WasSuccessful => Status == ApiResultStatus.Done;
        public Exception? Exception { get; set; } = null;

        public static class WebCallStatus
        {
            public const ApiResultStatus Success = ApiResultStatus.Done;
        }
    }
}
