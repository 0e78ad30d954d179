/*
 * Stands in for a real analytics backend by writing each event or exception to the debug log
 * instead of sending it anywhere. Both tracking methods log the event name or the exception,
 * followed by any properties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cyriro.Mobile.Application.Support.Logging;

namespace Cyriro.Mobile.Application.Support.Analytics
{
    public class StubAnalytics : IAnalytics
    {
        private readonly ILogger _logger;

        public StubAnalytics(ILogger logger)
        {
            _logger = logger;
            _logger.Debug($"DummyAnalytics.Initialize");
        }

        public void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            StringBuilder sb = new StringBuilder();
            // When properties is null, only the bracketed name or exception is logged.
            if (properties != null)
            {
                var keys = properties.Keys;
                foreach (var key in keys)
                {
                    // Each pair adds " [key=value]" with a leading space, so {a:1, b:2} produces "
                    // [a=1] [b=2]" right after the bracketed name.
                    sb.Append($" [{key}={properties[key]}]");
                }
            }
            _logger.Debug($"DummyAnalytics.TrackEvent [{name}]{sb}");
        }

        public void TrackException(Exception exception, IDictionary<string, string> properties = null)
        {
            StringBuilder sb = new StringBuilder();
            if (properties != null)
            {
                var keys = properties.Keys;
                foreach (var key in keys)
                {
                    sb.Append($" [{key}={properties[key]}]");
                }
            }
            // The exception is interpolated through its ToString, and a null exception gives empty
            // brackets.
            _logger.Debug($"DummyAnalytics.TrackException [{exception}]{sb}");
        }
    }
}
