namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Removes finished job data and resources from the device.
    /// </summary>
    public interface IDataCleanupService
    {
        /// <summary>
        /// Removes all unnecessary job information from the device, including job instances that have transpired, resources, etc.
        /// </summary>
        void ClearStorage();
    }
}
