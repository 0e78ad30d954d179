namespace WorkfloPlus.Core.MessageTypes
{
    /// <summary>
    /// Published after new server settings have been saved.
    /// </summary>
    public class ServerSettingsUpdated
    {
    }
}
