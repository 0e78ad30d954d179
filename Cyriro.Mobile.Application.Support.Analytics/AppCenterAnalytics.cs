/*
 * Sends analytics events and caught exceptions to App Center, and starts the SDK with its
 * Analytics and Crashes services at most once per process. The first constructor call does the
 * start under a static lock, so later instances skip it. Each tracking call wraps its SDK call and
 * logs any failure instead of throwing.
 */
using System;
using System.Collections.Generic;
using Cyriro.Mobile.Application.Support.Configuration.AppConfig;
using Cyriro.Mobile.Application.Support.Logging;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Cyriro.Mobile.Application.Support.Analytics
{
    public class AppCenterAnalytics : IAnalytics
    {
        private static object _lock = new object();
        /// <summary>
        /// Shared by all instances. It is set after the first constructor run even when no id was
        /// given or the start failed, so the start is never retried.
        /// </summary>
        private static bool _initialized = false;

        private readonly ILogger _logger;

        public AppCenterAnalytics(IAppConfig appConfig, ILogger logger)
        {
            _logger = logger;
            lock (_lock)
            {
                if (!_initialized)
                {
                    // A null config and an empty id are treated alike: the start is skipped, with
                    // only a warning.
                    if (string.IsNullOrEmpty(appConfig?.AnalyticsTrackingId))
                    {
                        _logger.Warn("No appSecret supplied for AppCenterAnalytics, crash reporting and event tracking will not be enabled for this session");
                    }
                    else
                    {
                        try
                        {
                            _logger.Info("Initializing AppCenterAnalytics");
                            AppCenter.Start(appConfig.AnalyticsTrackingId, typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Crashes));    
                        }
                        catch (Exception e)
                        {
                            _logger.Error("AppCenterAnalytics.Start failed", e);
                        }
                    }
                    _initialized = true;
                }
            }
        }

        public void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            try
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(name, properties);
            }
            catch(Exception e)
            {
                // The failure is logged and not rethrown, so a tracking error never reaches the
                // caller.
                _logger.Error("AppCenterAnalytics.TrackEvent failed", e);
            }

        }

        public void TrackException(Exception exception, IDictionary<string, string> properties = null)
        {

            try
            {
                Crashes.TrackError(exception, properties);
            }
            catch(Exception e)
            {
                _logger.Error("AppCenterCrashes.TrackError failed", e);
            }
        }
    }
}
