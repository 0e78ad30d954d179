using WorkfloPlus.Core.WebApi.Settings.DataContracts;

namespace WorkfloPlus.Core.Repositories
{
    /// <summary>
    /// Interface for querying the <see cref="ServerSettingsModel"/> from local device storage.
    /// </summary>
    public interface ISettingsRepository
    {
        /// <summary>
        /// Saves the <see cref="ServerSettingsModel"/> to local device storage.
        /// </summary>
        /// <param name="settings"></param>
        void Save(ServerSettingsModel settings);

        /// <summary>
        /// Returns the <see cref="ServerSettingsModel"/> from local device storage.
        /// </summary>
        ServerSettingsModel Get();
    }
}
