using Android.App;
using Android.Content;

namespace WorkfloPlus.Droid.Activities
{
    /// <summary>
    /// Ends the app when it cannot go on (storage permission gone, an unhandled exception).
    /// </summary>
    public static class AppTerminator
    {
        /// <summary>
        /// Closes every screen of the task (an activity's whole stack), then kills the process.
        /// </summary>
        public static void TerminateTheApp(Context context)
        {
            (context as Activity)?.FinishAffinity();
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
    }
}
