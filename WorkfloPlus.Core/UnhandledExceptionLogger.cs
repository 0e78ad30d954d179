/*
 * Reports an unhandled exception to analytics and also writes it to the log at fatal level with
 * one fixed message, using dependencies supplied at construction.
 */
using System;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Logging;

namespace WorkfloPlus.Core
{
    public class UnhandledExceptionLogger : IUnhandledExceptionLogger
    {
        private const string UnhandledExceptionMessage = "Unhandled Exception Encountered";

        private IAnalytics _analytics;
        private ILogger _logger;

        public UnhandledExceptionLogger(IAnalytics analytics, ILogger logger)
        {
            _analytics = analytics;
            _logger = logger;
        }

        public void LogException(Exception exception)
        {
            // Analytics runs first, so if tracking throws, the fatal log entry is never written.
            _analytics.TrackException(exception);
            _logger.Fatal(UnhandledExceptionMessage, exception);
        }
    }
}
