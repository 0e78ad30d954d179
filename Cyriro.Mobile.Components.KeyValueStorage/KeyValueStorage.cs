/*
 * Stores strings and serialized objects in the device Preferences store by string key, and tracks
 * for each key whether it should survive a clear. Every save or remove updates an in-memory map of
 * key to persisted flag and writes that map, serialized, back to Preferences under a reserved key.
 * The constructor reloads the map so flags outlive app restarts. Reads and removes throw when the
 * key is absent, and ClearObjects deletes only entries whose flag is false.
 */
using System.Collections.Generic;
using System.Linq;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Application.Support.DataConversion;
using Xamarin.Essentials;
using Cyriro.Mobile.Application.Support.Error.Exception;

namespace Cyriro.Mobile.Components.KeyValueStorage
{
    public interface IKeyValueStorage
    {
        /// <summary>
        /// When persisted is true, the entry is kept by ClearObjects; otherwise it is removed
        /// there.
        /// </summary>
        void SaveObject<T>(string key, T objectToSave, bool persisted = false) where T : new();

        T ReadObject<T>(string key) where T : new();

        void RemoveObject(string key);

        void SaveString(string key, string value, bool persisted = false);

        string ReadString(string key);

        void ClearObjects();

        bool ContainsKey(string key);
    }

    public class KeyValueStorage : IKeyValueStorage
    {
        /// <summary>
        /// Static, so every instance shares one lock over the single Preferences store.
        /// </summary>
        static readonly object _lockObj = new object();
        const string PersistedDataMapKey = "PersistedDataMap";

        /// <summary>
        /// Holds each saved key and its persisted flag; it is mirrored to Preferences under
        /// PersistedDataMapKey after each change.
        /// </summary>
        IDictionary<string, bool> _persistedDataMap;
        readonly IDataConverter _dataConverter;

        public KeyValueStorage(IDataConverter dataConverter)
        {
            _dataConverter = dataConverter;
            // On first run the reserved key is absent, so the map starts empty.
            _persistedDataMap = ContainsKey(PersistedDataMapKey)
                ? ReadObject<Dictionary<string, bool>>(PersistedDataMapKey) 
                : new Dictionary<string, bool>();
        }

        public T ReadObject<T>(string key) where T : new()
        {
            Throw.IfNullOrEmpty(key, nameof(key));
            lock (_lockObj)
            {
                if (!Preferences.ContainsKey(key))
                {
                    throw new WorkfloPlusException($"Key '{key}' does not exist in preferences");
                }

                var serializedObject = Preferences.Get(key, null);
                // A key stored with an empty or null string yields default(T) instead of calling
                // the converter.
                return string.IsNullOrEmpty(serializedObject) ? default : _dataConverter.Deserialize<T>(serializedObject);
            }
        }

        public void RemoveObject(string key)
        {
            Throw.IfNullOrEmpty(key, nameof(key));
            lock (_lockObj)
            {
                if (!Preferences.ContainsKey(key))
                {
                    throw new WorkfloPlusException($"Key '{key}' does not exist in preferences");
                }

                Preferences.Remove(key);
                _persistedDataMap.Remove(key);
                // Rewrites the whole map so the stored copy no longer lists the removed key.
                Preferences.Set(PersistedDataMapKey, _dataConverter.Serialize(_persistedDataMap));
            }
        }

        public void SaveObject<T>(string key, T objectToSave, bool persisted = false)
            where T : new()
        {
            Throw.IfNullOrEmpty(key, nameof(key));
            Throw.IfNull(objectToSave, nameof(objectToSave));

            var serializedObject = _dataConverter.Serialize(objectToSave);
            lock (_lockObj)
            {
                if (Preferences.ContainsKey(key))
                {
                    Preferences.Remove(key);
                }
                
                Preferences.Set(key, serializedObject);

                // Dictionary.Add throws on a duplicate key, so an existing flag is dropped first;
                // re-saving a key thus replaces its flag, e.g. true then false leaves false.
                if (_persistedDataMap.ContainsKey(key))
                {
                    _persistedDataMap.Remove(key);
                }

                _persistedDataMap.Add(key, persisted);
                Preferences.Set(PersistedDataMapKey, _dataConverter.Serialize(_persistedDataMap));
            }
        }

        public void SaveString(string key, string value, bool persisted = false)
        {
            Throw.IfNullOrEmpty(key, nameof(key));
            // Empty values are rejected here, unlike SaveObject, which only rejects null.
            Throw.IfNullOrEmpty(value, nameof(value));
            lock (_lockObj)
            {
                if (Preferences.ContainsKey(key))
                {
                    Preferences.Remove(key);
                }

                Preferences.Set(key, value);

                if (_persistedDataMap.ContainsKey(key))
                {
                    _persistedDataMap.Remove(key);
                }

                _persistedDataMap.Add(key, persisted);
                Preferences.Set(PersistedDataMapKey, _dataConverter.Serialize(_persistedDataMap));
            }
        }

        public string ReadString(string key)
        {
            Throw.IfNullOrEmpty(key, nameof(key));
            lock (_lockObj)
            {
                if (!Preferences.ContainsKey(key))
                {
                    throw new WorkfloPlusException($"Key '{key}' does not exist in preferences");
                }
                return Preferences.Get(key, null);
            }
        }

        public void ClearObjects()
        {
            // Iterates a copy because RemoveObject deletes from _persistedDataMap, and changing a
            // dictionary while enumerating it throws.
            var mapSnapshot =
                _persistedDataMap.ToDictionary(entry => entry.Key, entry => entry.Value);

            foreach (var persistedEntry in mapSnapshot)
            {
                // Checks presence first, since RemoveObject throws for a key missing from
                // Preferences even if the map still lists it.
                if (!persistedEntry.Value && ContainsKey(persistedEntry.Key))
                {
                    RemoveObject(persistedEntry.Key);
                }
            }
        }

        public bool ContainsKey(string key)
        {
            Throw.IfNullOrEmpty(key, nameof(key));
            // Takes no lock, and also reports keys never written through this class.
            return Preferences.ContainsKey(key);
        }
    }
}
