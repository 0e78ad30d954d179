using NLog;
using System;
using System.Diagnostics;
using System.IO;
using NLog.Layouts;
using NLog.Config;
using NLog.Targets;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Cyriro.Mobile.Application.Support.Logging
{
    /// <summary>
    /// Base Logger class, will implement Abstract Methods from ILogger and abstract platform specific logging.
    /// </summary>
    public abstract class BaseLogger : ILogger
    {
        /// <summary>
        /// Static, so every BaseLogger instance shares the NLog logger from the most recent
        /// Initialize call. Until Initialize runs it is null, and the "?." calls below then write
        /// nothing to the file while the device log still gets output.
        /// </summary>
        private static Logger _internalLogger;
        private LogLevel _activeLoggingLevel;
        private LoggingConfiguration _loggingConfig;

        /// <summary>
        /// Used to output to the device log.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="messageLevel"></param>
        protected abstract void WriteToDeviceLog(string message, Cyriro.Mobile.Application.Support.Logging.LogLevel messageLevel);

        /// <summary>
        /// Recommended Usage: Call this function <c>once</c> from inside the last constructor <c>(with zero or more parameters)</c> of <c>IApplication</c> implementation.
        /// Initialize the logging.
        /// Uses NLog as the implementation.  The platform specific implementations will call this function to setup the log target.
        /// </summary>
        /// <param name="logLevel">Minimum Log level to log for this instance</param>
        public void Initialize(LogLevel logLevel, string logFileBasePath)
        {
            // This keeps the library enum value so the device-log filter can compare against it
            // directly. NLog only ever sees the mapped level.
            _activeLoggingLevel = logLevel;

            // Rolled-over files go to "<base>/Archive/<yyyy-MM-dd>.txt". Only the 30 newest are
            // kept there (MaxArchiveFiles).
            string archDir = Path.Combine(logFileBasePath, "Archive");

            // Step 1. Create configuration object 
            _loggingConfig = new LoggingConfiguration();

            // Step 2. Create target 
            var fileTarget = new FileTarget()
            {
                Name = "FileTarget",
                Layout = "${longdate} [${level}] ${message}${onexception:${newline}${exception:format=ToString:maxInnerExceptionLevel=5:innerFormat=ToString}}",
                FileName = Path.Combine(logFileBasePath, "${shortdate}.txt"),
                LineEnding = LineEndingMode.CRLF,
                ArchiveFileName = Path.Combine(archDir, "{#}.txt"),
                ArchiveNumbering = ArchiveNumberingMode.Date,
                ArchiveEvery = FileArchivePeriod.Day,
                ArchiveDateFormat = "yyyy-MM-dd",
                MaxArchiveFiles = 30,
            };

            // All maps to Debug and Off falls through to Info, so the file still receives Info and
            // above when Off is chosen.
            var nLogLogLevel = MapToNLogLevel(logLevel);

            // Step 3. Add the rule for the target 
            _loggingConfig.AddRule(nLogLogLevel, NLog.LogLevel.Fatal, fileTarget);
            // Assigning this replaces NLog's whole global configuration, so it also affects any
            // other NLog user in the process.
            LogManager.Configuration = _loggingConfig;

            // This must come after Configuration is set, so the logger binds to the file rule
            // created above.
            _internalLogger = LogManager.GetCurrentClassLogger();
            _internalLogger.Info("Logging initialized");
        }

        #region Undecorated Methods
        /// <summary>
        /// To be called within a class in application or core projects at the start of a method block.
        /// </summary>
        /// <example>Debug("Entering method with parameters param1..paramN"); </example>
        public void Debug(string message, [CallerFilePath] string callerFilePath = null, [CallerMemberName] string callerMemberName = null)
        {
            string decoratedMessage = PrependThreadNumberAndCallerDetails(message, callerFilePath, callerMemberName);

            _internalLogger?.Debug(decoratedMessage);
            WriteToDeviceLogIfActive(decoratedMessage, LogLevel.Debug); // iOS / Android Log
        }

        public void Info(string message, [CallerFilePath] string callerFilePath = null, [CallerMemberName] string callerMemberName = null)
        {
            string decoratedMessage = PrependThreadNumberAndCallerDetails(message, callerFilePath, callerMemberName);

            _internalLogger?.Info(decoratedMessage);
            WriteToDeviceLogIfActive(decoratedMessage, LogLevel.Info); // iOS / Android Log
        }

        public void Warn(string message, [CallerFilePath] string callerFilePath = null, [CallerMemberName] string callerMemberName = null)
        {
            string decoratedMessage = PrependThreadNumberAndCallerDetails(message, callerFilePath, callerMemberName);

            _internalLogger?.Warn(decoratedMessage);
            WriteToDeviceLogIfActive(decoratedMessage, LogLevel.Warn); // iOS / Android Log
        }

        public void Error(string message, [CallerFilePath] string callerFilePath = null, [CallerMemberName] string callerMemberName = null)
        {
            string decoratedMessage = PrependThreadNumberAndCallerDetails(message, callerFilePath, callerMemberName);

            _internalLogger?.Error(decoratedMessage);
            WriteToDeviceLogIfActive(decoratedMessage, LogLevel.Error); // iOS / Android Log
        }

        public void Fatal(string message, [CallerFilePath] string callerFilePath = null, [CallerMemberName] string callerMemberName = null)
        {
            string decoratedMessage = PrependThreadNumberAndCallerDetails(message, callerFilePath, callerMemberName);

            _internalLogger?.Fatal(decoratedMessage);
            WriteToDeviceLogIfActive(decoratedMessage, LogLevel.Fatal); // iOS / Android Log
        }
        #endregion

        #region Decorated Methods
        /// <summary>
        /// To be called within a class in application or core projects at the start of a method block.
        /// </summary>
        /// <example>Debug("Entering method with parameters param1..paramN"); </example>
        public void Debug(string message, Exception ex, [CallerFilePath] string callerFilePath = null, [CallerMemberName] string callerMemberName = null)
        {
            string decoratedMessage = PrependThreadNumberAndCallerDetails(message, callerFilePath, callerMemberName);

            _internalLogger?.Debug(ex, decoratedMessage);
            WriteToDeviceLogIfActive(decoratedMessage, LogLevel.Debug, ex); // iOS / Android Log
        }

        public void Info(string message, Exception ex, [CallerFilePath] string callerFilePath = null, [CallerMemberName] string callerMemberName = null)
        {
            string decoratedMessage = PrependThreadNumberAndCallerDetails(message, callerFilePath, callerMemberName);

            _internalLogger?.Info(ex, decoratedMessage);
            WriteToDeviceLogIfActive(decoratedMessage, LogLevel.Info, ex); // iOS / Android Log
        }

        public void Warn(string message, Exception ex, [CallerFilePath] string callerFilePath = null, [CallerMemberName] string callerMemberName = null)
        {
            string decoratedMessage = PrependThreadNumberAndCallerDetails(message, callerFilePath, callerMemberName);

            _internalLogger?.Warn(ex, decoratedMessage);
            WriteToDeviceLogIfActive(decoratedMessage, LogLevel.Warn, ex); // iOS / Android Log
        }

        public void Error(string message, Exception ex, [CallerFilePath] string callerFilePath = null, [CallerMemberName] string callerMemberName = null)
        {
            string decoratedMessage = PrependThreadNumberAndCallerDetails(message, callerFilePath, callerMemberName);

            _internalLogger?.Error(ex, decoratedMessage);
            WriteToDeviceLogIfActive(decoratedMessage, LogLevel.Error, ex); // iOS / Android Log
        }

        public void Fatal(string message, Exception ex, [CallerFilePath] string callerFilePath = null, [CallerMemberName] string callerMemberName = null)
        {
            string decoratedMessage = PrependThreadNumberAndCallerDetails(message, callerFilePath, callerMemberName);

            _internalLogger?.Fatal(ex, decoratedMessage);
            WriteToDeviceLogIfActive(decoratedMessage, LogLevel.Fatal, ex); // iOS / Android Log
        }
        #endregion

        public string GetLoggerPath()
        {
            // This assumes the file target is the first and only target in the config. It throws
            // if Initialize has not run, because _loggingConfig is still null then.
            FileTarget target = (NLog.Targets.FileTarget)_loggingConfig.AllTargets[0];

            // The file name is rendered for the current time so "${shortdate}" resolves to today,
            // e.g. "<base>/2024-05-01.txt".
            LogEventInfo logEventInfo = new LogEventInfo()
            {
                TimeStamp = DateTime.Now
            };
            String fileName = target.FileName.Render(logEventInfo);

            // Check if Log File Exists
            if (System.IO.File.Exists(fileName) == false)
            {
                // Null means today's file has not been written yet, even though logging may be
                // configured.
                return null;
            }

            return fileName;
        }

        #region Helper methods
        private void WriteToDeviceLogIfActive(string message, Cyriro.Mobile.Application.Support.Logging.LogLevel messageLevel, Exception ex = null)
        {

            // This relies on the enum's declaration order (All < Debug < ... < Off). With Off, no
            // message reaches the device log.
            if (messageLevel >= _activeLoggingLevel)
            {
                // The exception is appended in ToString form, so stack traces go to the device
                // log. The file layout adds the exception separately through ${onexception}.
                WriteToDeviceLog(message + (ex !=null ? $" EXCEPTION: {ex}":string.Empty), messageLevel); // iOS / Android Log

            }
        }

        private string PrependThreadNumberAndCallerDetails(string message, string callerFilePath, string callerMemberName)
        {
            var callerDetails = String.Empty;
            if (!String.IsNullOrEmpty(callerFilePath) && !String.IsNullOrEmpty(callerMemberName))
            {
                // A path containing "/" is split on the last "/", otherwise on the last "\". If
                // neither is present the index is -1, and Substring(0) keeps the whole string.
                int lastSlashIndex = callerFilePath.Contains("/") ? callerFilePath.LastIndexOf("/") : callerFilePath.LastIndexOf("\\"); /* // for iOS/Android : for Windows */
                String fileNameOnlyWithoutPath = callerFilePath.Substring(lastSlashIndex + 1) ?? "";

                // Assigns full Caller Details
                callerDetails = " [" + fileNameOnlyWithoutPath + "::" + callerMemberName + "]";
            }
            // Example: "[Thread-7] [Foo.cs::Bar] hello". Without caller info it becomes
            // "[Thread-7] hello".
            return $"[Thread-{Thread.CurrentThread.ManagedThreadId}]{callerDetails} {message}";
        }

        private NLog.LogLevel MapToNLogLevel(LogLevel logLevel)
        {
            // Any value not listed here, including Off, falls back to Info.
            switch (logLevel)
            {
                case LogLevel.All:
                case LogLevel.Debug:
                    return NLog.LogLevel.Debug;
                case LogLevel.Info:
                    return NLog.LogLevel.Info;
                case LogLevel.Warn:
                    return NLog.LogLevel.Warn;
                case LogLevel.Error:
                    return NLog.LogLevel.Error;
                case LogLevel.Fatal:
                    return NLog.LogLevel.Fatal;
                default:
                    return NLog.LogLevel.Info;
            }

        }
        #endregion
    }
}
