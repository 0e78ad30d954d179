/*
 * Serves server-provided team settings to the app by reading them from a settings repository on
 * first use and caching the result. Every property goes through the private Settings() accessor,
 * which loads the model under a lock and reuses it. A ServerSettingsUpdated message clears the
 * cache so the next read reloads. Some values are adjusted for the device's platform or
 * manufacturer, and disposing the service ends the message subscription.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using WorkfloPlus.Core.MessageTypes;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.WebApi.Settings.DataContracts;
using Xamarin.Essentials;

namespace WorkfloPlus.Core.Services
{
    public class SettingsService : ISettingsService, IDisposable
    {
        private const string RealwearManufacturer = "realwear";
        /// <summary>
        /// Serialises the lazy load and the cache clear so a message arriving mid-load cannot leave
        /// a half-updated cache.
        /// </summary>
        private readonly object _lockObject = new object();
        private readonly ILogger _logger;
        private readonly ISubscription<ServerSettingsUpdated> _serverSettingsUpdatedMessageSubscription;
        private readonly ISettingsRepository _settingsRepository;
        /// <summary>
        /// Cached model; null means it has not been loaded yet or was cleared by a settings update.
        /// </summary>
        private ServerSettingsModel _settings;

        public SettingsService(ISettingsRepository settingsRepository, IEventMessenger eventMessenger, ILogger logger)
        {
            _settingsRepository = settingsRepository;
            // The subscription is kept so Dispose can end it; until then each settings update
            // invalidates the cache.
            _serverSettingsUpdatedMessageSubscription = eventMessenger.Subscribe<ServerSettingsUpdated>(HandleServerSettingsUpdatedMessage);
            _logger = logger;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the subscription is released, and only when disposing is true; a false argument
        /// does nothing.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _serverSettingsUpdatedMessageSubscription?.Dispose();
            }
        }

        public RequirementLevel GoBackReason => Settings().GoBackReason;
        public bool CheckDeviceTime => Settings().CheckDeviceTime;
        public int? AutoDeviceSignOut => Settings().AutoDeviceSignOut;
        /// <summary>
        /// A missing AutoDownload section falls back to Optional here and to 0 for the lapsed time
        /// below.
        /// </summary>
        public RequirementLevel WorkflowUpdateMode => Settings().AutoDownload?.WorkflowUpdateMode ?? RequirementLevel.Optional;
        public int WorkflowUpdateLapsedTime => Settings().AutoDownload?.WorkflowUpdateLapsedTime ?? 0;
        public bool StoreDBOnExternalStorage => Settings().StoreDBOnExternalStorage;
        public bool PermanentDataEdit => Settings().PermanentDataEdit;
        public string DefaultReport => Settings().Reports?.DefaultReport ?? string.Empty;

        public string DefaultTimezone => Settings().DefaultTimezone;

        public bool EnableJobNaming=> Settings().EnableJobNaming;

        public bool DisableJobRestart => Settings().DisableJobRestart;
        public bool RequiresAbandonReason => Settings().RequiresAbandonReason;

        [ExcludeFromCodeCoverage]
        public bool IntranetMode()
        {
            var value = Settings().IntranetMode;
            // The server value is overridden to false on Android below major version 8, on every
            // iOS device and on any manufacturer containing "realwear"; e.g. Android 7.1 yields
            // false even when the setting is true.
            if ((DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major < 8)
                || DeviceInfo.Platform == DevicePlatform.iOS
                || DeviceInfo.Manufacturer.ToLowerInvariant().Contains(RealwearManufacturer))
            {
                value = false;
            }

            return value;
        }

        public bool HasTeamSettings()
        {
            ServerSettingsModel settings = null;
            try
            {
                // Queries the repository directly rather than the cache, so a thrown error is
                // logged and reported as false instead of propagating.
                settings = _settingsRepository.Get();
            }
            catch (Exception e)
            {
                _logger.Error("Failed to get settings from repository", e);
            }

            return settings != null;
        }

        [ExcludeFromCodeCoverage]
        public string RemoteExpertSolution
        {
            get
            {
                string solution = null;
                // The manufacturer test comes first so a RealWear device, even when it also
                // reports Android, gets the HMT value; platforms matching no branch return null.
                if (DeviceInfo.Manufacturer.ToLowerInvariant().Contains(RealwearManufacturer))
                {
                    solution = Settings().RemoteExpertSolution?.HMT;
                }
                else if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    solution = Settings().RemoteExpertSolution?.Android;
                }
                else if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    solution = Settings().RemoteExpertSolution?.Ios;
                }

                return solution;
            }
        }

        public string RemoteExpertProductName => Settings().RemoteExpertSolution?.ProductName;

        private void HandleServerSettingsUpdatedMessage(ServerSettingsUpdated message)
        {
            lock (_lockObject)
            {
                // Only clears the cache; the reload is deferred to the next Settings() call.
                _settings = null;
            }
        }

        private ServerSettingsModel Settings()
        {
            lock (_lockObject)
            {
                if (_settings == null)
                {
                    // A null result leaves the cache empty, so the next call queries the
                    // repository again.
                    _settings = _settingsRepository.Get();
                }

                return _settings;
            }
        }
    }
}
