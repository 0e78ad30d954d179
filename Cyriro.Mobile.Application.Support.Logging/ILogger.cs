/*
 * Declares the severity scale and the logging contract that BaseLogger implements: Initialize sets
 * up the file log and the device-log threshold, each message method then writes to both, and
 * GetLoggerPath reports the current day's file.
 */
using System;
namespace Cyriro.Mobile.Application.Support.Logging
{
    /// <summary>
    /// The order matters because BaseLogger sends a message to the device log only when its level
    /// is at or above the active level, so All is lowest and Off highest.
    /// </summary>
    public enum LogLevel
    {
        All,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        /// <summary>
        /// No message method logs at Off, so choosing it silences the device log.
        /// </summary>
        Off,
        /// <summary>
        /// Alias with the same value as All.
        /// </summary>
        ENABLED = All
    }

    public interface ILogger
    {
        /// <summary>
        /// Call this before the message methods, because until then BaseLogger skips the file log.
        /// </summary>
        void Initialize(LogLevel logLevel, string logFileBasePath);

        /// <summary>
        /// The compiler fills in the caller parameters, and BaseLogger turns them into a
        /// "[File.cs::Member]" prefix.
        /// </summary>
        void Debug(string message, [System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = null, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null);
        void Info(string message, [System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = null, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null);
        void Warn(string message, [System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = null, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null);
        void Error(string message, [System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = null, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null);
        void Fatal(string message, [System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = null, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null);

        void Debug(string message, Exception ex, [System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = null, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null);
        void Info(string message, Exception ex, [System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = null, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null);
        void Warn(string message, Exception ex, [System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = null, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null);
        void Error(string message, Exception ex, [System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = null, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null);
        void Fatal(string message, Exception ex, [System.Runtime.CompilerServices.CallerFilePath] string callerFilePath = null, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null);

        /// <summary>
        /// Returns null while today's file does not exist yet.
        /// </summary>
        string GetLoggerPath();
    }
}
