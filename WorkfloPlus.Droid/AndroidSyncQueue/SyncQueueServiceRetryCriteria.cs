using System.Net;
using System.Security.Cryptography;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Components.Hashing;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Models.Sync;
using Newtonsoft.Json;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.WebApi.Resource;

namespace WorkfloPlus.AndroidSyncQueue
{
	/// <summary>
	/// Defines which API http status codes should be retried to sync the resource
	/// </summary>
	public static class SyncQueueServiceRetryCriteria
    {
		#region Public Methods

		/// <summary>
		/// Defines which API http status codes should be retried to sync the resource
		/// </summary>
		public static bool ShouldRetry(HttpStatusCode apiResponseStatusCode)
		{
			// Every status not listed, including 501 and all 4xx codes, counts as not retryable.
			bool shouldRetry = false;

			switch(apiResponseStatusCode)
			{
				case HttpStatusCode.InternalServerError: // 500
				// 502, 503 and 504 are treated as passing gateway or load problems, like 500, and
				// so are worth another try.
				case HttpStatusCode.BadGateway:
				case HttpStatusCode.ServiceUnavailable:
				case HttpStatusCode.GatewayTimeout:
					shouldRetry = true;
					break;
			}

			return shouldRetry;
		}

		#endregion
	}
}
