namespace WorkfloPlus.Core.ViewModels.Support
{
    /// <summary>
    /// Marker for what a host (activity or fragment) offers its view model: alerts, navigation,
    /// permission checks. View models test for the concrete interfaces with HasCapability.
    /// </summary>
    public interface IHostCapability
    {
    }
}
