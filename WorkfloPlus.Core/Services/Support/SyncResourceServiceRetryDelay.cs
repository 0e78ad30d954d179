/*
 * Supplies fixed resource sync retry settings: a 5-second delay and 10 retries.
 */
namespace WorkfloPlus.Core.Services.Support
{
    public class SyncResourceServiceRetryDelay : ISyncResourceServiceRetryDelay
    {
        public int RetryDelayInSeconds => 5;
        public int MaxRetries => 10;
    }
}
