using System.Threading.Tasks;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Service has all functionality regarding initializing repositories.
    /// </summary>
    public interface IRepositoryInitializerService
    {
        /// <summary>
        /// Creates all necessary tables for all the repositories that require storage capabilities.
        /// </summary>
        /// <returns></returns>
        Task<bool> InitializeRepositoriesAsync();

        /// <summary>
        /// Checks to see if repositories are initialized.
        /// </summary>
        /// <returns>Returns a boolean result if it's initialized or not.</returns>
        bool CheckRepositoriesInitialized();

        /// <summary>
        /// Closes all required storage connections.
        /// </summary>
        /// <returns></returns>
        Task CloseConnectionsAsync();
    }
}
