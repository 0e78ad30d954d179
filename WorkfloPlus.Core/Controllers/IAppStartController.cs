/*
 * Startup contract covering the login check, repository initialisation and its check, requeueing
 * sync tasks, and team settings.
 */
namespace WorkfloPlus.Core.Controllers {
    using System.Threading.Tasks;

    public interface IAppStartController {
        Task<bool> IsLoggedIn();

        Task<bool> InitializeRepositoriesAsync();

        bool CheckRepositoriesInitialized();

        Task RequeueMissingSyncTasksAsync();

        bool HasTeamSettings();
    }
}
