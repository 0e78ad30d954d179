namespace WorkfloPlus.Core.MessageTypes
{
    /// <summary>
    /// Published when a sync brings new scheduled jobs; JobTitle is set only for a single job.
    /// </summary>
    public class ScheduledJobNotificationMessage
    {
        public int NumberOfNewJobs { get; set; }

        public string JobTitle { get; set; }
    }
}
