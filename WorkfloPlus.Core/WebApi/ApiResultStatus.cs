namespace WorkfloPlus.Core.WebApi
{
	/// <summary>
	/// Done is the success value. SyncAlreadyInProgress is reported when a sync is refused, not as
	/// a network failure.
	/// </summary>
	public enum ApiResultStatus
	{
		Done,
		NetworkError,
		Timeout,
		UnknownError,
		SyncAlreadyInProgress,
		Forbidden,
		InvalidStatusCode,
		SyncFailure,
		// Other names callers use for Done.
		Success = Done,
		Ok = Done
	}
}
