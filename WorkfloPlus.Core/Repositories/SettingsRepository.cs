/*
 * Keeps the server settings as one object under a single key in key-value storage, and announces
 * every save with a ServerSettingsUpdated message so other parts of the app can react.
 */
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Components.KeyValueStorage;
using WorkfloPlus.Core.MessageTypes;
using WorkfloPlus.Core.WebApi.Settings.DataContracts;

namespace WorkfloPlus.Core.Repositories
{
    public class SettingsRepository : ISettingsRepository
    {
        private const string Key = "settings";

        private readonly IKeyValueStorage _keyValueStorage;
        private readonly IEventMessenger _eventMessenger;

        public SettingsRepository(IKeyValueStorage keyValueStorage, IEventMessenger eventMessenger)
        {
            _keyValueStorage = keyValueStorage;
            _eventMessenger = eventMessenger;
        }

        public ServerSettingsModel Get()
        {
            return _keyValueStorage.ReadObject<ServerSettingsModel>(Key);
        }

        public void Save(ServerSettingsModel settings)
        {
            _keyValueStorage.SaveObject(Key, settings, false);
            // Published after the write, so a subscriber that calls Get on receipt reads the
            // settings just saved.
            _eventMessenger.Publish(new ServerSettingsUpdated());
        }
    }
}
