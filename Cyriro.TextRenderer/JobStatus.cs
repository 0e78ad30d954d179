/*
 * Lifecycle states of a job, read by HandlebarJobModel.Duration.
 */
namespace Cyriro.TextRenderer
{
    public enum JobStatus
    {
        NotStarted,
        Active,
        Paused,
        Completed,
        Abandoned,
    }
} 
