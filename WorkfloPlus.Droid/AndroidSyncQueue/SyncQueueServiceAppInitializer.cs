using Android.Content;
using WorkfloPlus.Core;
using WorkfloPlus.Droid.Application;

namespace WorkfloPlus.AndroidSyncQueue
{
	/// <summary>
	/// Helper to initialize the Android app if required. This is required for using the service with other parts of the application.
	/// </summary>
	public static class SyncQueueServiceAppInitializer
	{
		#region Class Members

		static readonly object _appInitializationLockObj = new object();

		#endregion

		#region Public Methods

		/// <summary>
		/// May be called from several services at once; the lock keeps MainApplication.Initialize
		/// from running twice when the service process starts without the UI.
		/// </summary>
		public static void InitializeAppIfRequired(Context context)
		{
			lock (_appInitializationLockObj)
			{
				if (!App.IsInitialized)
				{
					MainApplication.Initialize(context);
				}
			}
		}

		#endregion
	}
}
