namespace Cyriro.Mobile.Models.Instance
{
    /// <summary>
    /// Copied property by property through reflection, so any property added needs a setter.
    /// </summary>
    public class InstanceMetadata
    {
    }
}
