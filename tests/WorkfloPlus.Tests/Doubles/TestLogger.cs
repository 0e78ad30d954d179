using System.Collections.Generic;
using Cyriro.Mobile.Application.Support.Logging;

namespace WorkfloPlus.Tests.Doubles
{
    /// <summary>The real BaseLogger, with the device log kept in a list.</summary>
    public class TestLogger : BaseLogger
    {
        public List<string> Lines { get; } = new List<string>();

        protected override void WriteToDeviceLog(string message, LogLevel messageLevel)
        {
            lock (Lines)
            {
                Lines.Add($"{messageLevel}: {message}");
            }
        }
    }
}
