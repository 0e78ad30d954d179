/*
 * Fetches the settings through the web API and saves them through the repository only when the
 * call succeeded and returned a result, logging either outcome. It then hands the API result back
 * unchanged, so the caller can read its status and exception.
 */
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Logging;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Settings;
using WorkfloPlus.Core.WebApi.Settings.DataContracts;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Fetches the team settings from the server and stores them on the device.
    /// </summary>
    public class SyncSettingsService : ISyncSettingsService
    {
        private readonly ISettingsWebApi _settingsWebApi;
        private readonly ISettingsRepository _settingsRepository;
        private readonly ILogger _logger;

        public SyncSettingsService(ISettingsWebApi settingsWebApi, ISettingsRepository settingsRepository, ILogger logger)
        {
            _settingsWebApi = settingsWebApi;
            _settingsRepository = settingsRepository;
            _logger = logger;
        }

        /// <summary>
        /// The token reaches only the web call; saving does not take it. The same result object is
        /// returned whether or not anything was saved.
        /// </summary>
        public async Task<GetApiResult<ServerSettingsModel>> Sync(CancellationToken cancellationToken)
        {
            _logger.Info("Beginning settings sync");

            var apiResult = await _settingsWebApi.GetSettingsFromServerAsync(cancellationToken);

            // A failed or empty response leaves the stored settings as they were.
            if (apiResult.WasSuccessful && apiResult.Result != null)
            {
                _settingsRepository.Save(apiResult.Result);
                _logger.Info("Finished updating settings");
            }
            else
            {
                // The null-conditional keeps a failure without an exception from throwing here; a
                // successful call with a null result logs its status and nothing after it.
                _logger.Error($"Failed to get settings from server: {apiResult.Status} {apiResult.Exception?.Message}");
            }

            return apiResult;
        }
    }
}
