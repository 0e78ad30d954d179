/*
 * Looks for a fixed-name JSON file in external storage and, when present, deserializes it into a
 * TeamServerConfig through the data converter. The existence check and the loader build the path
 * through the same helper, so both always refer to one file. Read and parse failures are logged
 * and returned as null, so the caller sees the same result as for no file.
 */
using System;
using Cyriro.Mobile.Application.Support.DataConversion;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Models.Authentication;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Reads a team server config placed on the device's external storage as a JSON file, for
    /// example {"AuthenticationServerBaseUrl": "https://auth.example"}.
    /// </summary>
    public class TeamServerConfigService : ITeamServerConfigService
    {
        public const string TeamServerConfigFileName = "TeamServerConfig.json";

        private readonly IStorageProvider<string> _storageProvider;
        private readonly IDataConverter _dataConverter;
        private readonly ILogger _logger;

        public TeamServerConfigService(IStorageProvider<string> storageProvider, IDataConverter dataConverter, ILogger logger)
        {
            _storageProvider = storageProvider;
            _dataConverter = dataConverter;
            _logger = logger;
        }

        /// <summary>
        /// Returns null when there is no file or it cannot be read.
        /// </summary>
        public TeamServerConfig LoadTeamServerConfigFromExternalStorageIfExists()
        {
            // Checking first means a missing file returns null without a read attempt or an error
            // in the log.
            if (!HasTeamServerConfigOnExternalStorage())
            {
                return null;
            }

            try
            {
                var content = _storageProvider.Retrieve(GetConfigFilePath());
                // Blank or whitespace-only content gives null and never reaches the deserializer.
                // A read or deserialize failure goes to the catch below.
                return string.IsNullOrWhiteSpace(content) ? null : _dataConverter.Deserialize<TeamServerConfig>(content);
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so a broken file behaves like an absent
                // one.
                _logger.Error("Unable to read the team server config from external storage", e);
                return null;
            }
        }

        public bool HasTeamServerConfigOnExternalStorage()
        {
            return _storageProvider.CheckFileExists(GetConfigFilePath());
        }

        private string GetConfigFilePath() => _storageProvider.GetPath(true, TeamServerConfigFileName);
    }
}
