namespace WorkfloPlus.Core.MessageTypes
{
    /// <summary>
    /// Published after the local list of workflows (jobs) has been refreshed from the server.
    /// </summary>
    public class JobsUpdatedMessage
    {
    }
}
