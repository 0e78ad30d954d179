using System;
using Android.App;
using Android.Content;

namespace WorkfloPlus.Realwear.Activities
{
    /// <summary>
    /// Ends the app: closes the screens of the calling activity's task and stops the process (after
    /// an unhandled exception, or when storage permission is missing).
    /// </summary>
    public static class AppTerminator
    {
        public static void TerminateTheApp(Context context)
        {
            (context as Activity)?.FinishAffinity();
            Environment.Exit(1);
        }
    }
}
