/*
 * Contract for recording named events and exceptions, each with optional string properties, which
 * may be null.
 */
using System;
using System.Collections.Generic;

namespace Cyriro.Mobile.Application.Support.Analytics
{
    public interface IAnalytics
    {
        void TrackEvent(string name, IDictionary<string, string> properties = null);
        void TrackException(Exception exception, IDictionary<string, string> properties = null);
    }
}
