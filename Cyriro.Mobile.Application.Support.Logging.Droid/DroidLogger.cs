/*
 * Sends each log message to Android's logcat under one fixed tag, mapping the shared logging level
 * to the matching logcat priority.
 */
using Android.Util;
using Cyriro.Mobile.Application.Support.Logging;

namespace Cyriro.Mobile.Application.Support.Logging.Droid
{
    public class DroidLogger: BaseLogger
    {
        public const string AndroidLogMessageTag = "WorkfloPlus";

        override protected void WriteToDeviceLog(string message, LogLevel messageLevel)
        {
            switch (messageLevel)
            {
                case LogLevel.Debug:
                    Log.WriteLine(LogPriority.Debug, AndroidLogMessageTag, message);
                    break;
                case LogLevel.Warn:
                    Log.WriteLine(LogPriority.Warn, AndroidLogMessageTag, message);
                    break;
                case LogLevel.Error:
                // Fatal has no logcat priority of its own here, so it falls through and is written
                // as an Error entry.
                case LogLevel.Fatal:
                    Log.WriteLine(LogPriority.Error, AndroidLogMessageTag, message);
                    break;
                // Any level not matched above is written at Info priority.
                default:
                    Log.WriteLine(LogPriority.Info, AndroidLogMessageTag, message);
                    break;
            }
        }
    }
}
