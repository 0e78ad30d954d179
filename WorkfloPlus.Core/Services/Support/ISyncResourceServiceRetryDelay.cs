namespace WorkfloPlus.Core.Services.Support
{
	/// <summary>
	/// Retry policy for resource uploads. The delay is in seconds and MaxRetries caps attempts
	/// before the upload is abandoned.
	/// </summary>
	public interface ISyncResourceServiceRetryDelay
	{
		/// <summary>
		/// The delay in seconds between sync resource retries
		/// </summary>
		int RetryDelayInSeconds { get; }

		/// <summary>
		/// The max amount of retries a resource service should take before abandoning
		/// </summary>
		int MaxRetries { get; }
	}
}
