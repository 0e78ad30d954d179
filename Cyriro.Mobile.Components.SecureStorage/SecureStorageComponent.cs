using Cyriro.Mobile.Application.Support.DataConversion;
using Cyriro.Mobile.Application.Support.Logging;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Exception = Cyriro.Mobile.Application.Support.Error.Exception;

namespace Cyriro.Mobile.Components.SecureStorage
{
	/// <summary>
	/// Interface that defines all available methods within the <see cref="SecureStorageComponent"/>
	/// </summary>
	public interface ISecureStorageComponent
	{
		/// <summary>
		/// Saves the specified object into secure storage under the specified key.
		/// </summary>
		/// <typeparam name="T">The type of <paramref name="objectToSave"/>.</typeparam>
		/// <param name="key">The key to save the object under.</param>
		/// <param name="objectToSave">The object to save to secure storage.</param>
		Task SaveObject<T>(string key, T objectToSave) where T : new();

		/// <summary>
		/// Reads the specified object from secure storage using the specified key.
		/// </summary>
		/// <typeparam name="T">The type of object that should be loaded.</typeparam>
		/// <param name="key">The key to load the object from.</param>
		/// <returns><c>T</c> from storage.</returns>
		Task<T> ReadObject<T>(string key) where T : new();

		/// <summary>
		/// Removes the object, stored with the specified key, from secure storage.
		/// </summary>
		/// <param name="key">The key to remove from storage.</param>
		/// <returns>Returns true if object has been removed.</returns>
		bool RemoveObject(string key);

		/// <summary>
		/// Clears all objects from secure storage and deletes them (Cannot be undone).
		/// </summary>
		void ClearObjects();
	}

	/// <summary>
	/// Provides the ability to save and load object to secure storage on mobile devices
	/// </summary>
	public class SecureStorageComponent : ISecureStorageComponent
    {
		#region Private Fields

		private readonly IDataConverter _dataConverter;
		private readonly ILogger _logger;

		#endregion Private Fields

		/// <summary>
		/// Initializes a new instance of the <see cref="SecureStorageComponent"/> class.
		/// </summary>
		public SecureStorageComponent(IDataConverter dataConverter, ILogger logger)
		{
			_dataConverter = dataConverter;
			_logger = logger;
		}

		/// <summary>
		/// Reads the specified object from secure storage using the specified key.
		/// </summary>
		/// <typeparam name="T">The type of object that should be loaded.</typeparam>
		/// <param name="key">The key to load the object from.</param>
		/// <returns><c>T</c> from storage.</returns>
		public async Task<T> ReadObject<T>(string key) where T : new()
		{
			// Null or empty keys are rejected up front on every public method except ClearObjects,
			// before the platform store is touched.
			Exception.Throw.IfNullOrEmpty(key, nameof(key));
			string serializedObject = await GetSerialized(key);
			// An empty or missing entry yields default(T), which is null for reference types even
			// though T has a parameterless constructor; callers must handle null rather than
			// expect a new instance.
			return string.IsNullOrEmpty(serializedObject) ? default(T) : _dataConverter.Deserialize<T>(serializedObject);
		}
	
        /// <summary>
        /// Removes the object, stored with the specified key, from secure storage.
        /// </summary>
        /// <param name="key">The key to remove from storage.</param>
        /// <returns>Returns true if object has been removed.</returns>
        public bool RemoveObject(string key)
		{
			Exception.Throw.IfNullOrEmpty(key, nameof(key));
            return RemoveSerialized(key);
		}

		/// <summary>
		/// Saves the specified object into secure storage under the specified key.
		/// </summary>
		/// <typeparam name="T">The type of <paramref name="objectToSave"/>.</typeparam>
		/// <param name="key">The key to save the object under.</param>
		/// <param name="objectToSave">The object to save to secure storage.</param>
		public async Task SaveObject<T>(string key, T objectToSave) where T : new()
		{
			Exception.Throw.IfNullOrEmpty(key, nameof(key));
			// Null is rejected before serializing so a stored entry always holds a converted
			// object; an empty string would otherwise read back as default(T).
			Exception.Throw.IfNull(objectToSave, nameof(objectToSave));
			// The stored form is whatever text the data converter produces, so ReadObject must use
			// a converter that can read the same format and type.
			string serializedObject = _dataConverter.Serialize(objectToSave);
			await SaveSerialized(key, serializedObject);
		}

        /// <summary>
        /// Clears all objects from secure storage.
        /// </summary>
        public void ClearObjects()
        {
			// This wipes every entry the app has in secure storage, including values written by
			// other code that uses Xamarin.Essentials directly, not only objects saved through
			// this component.
			Xamarin.Essentials.SecureStorage.RemoveAll();
        }

        private async Task<string> GetSerialized(string key)
        {
			return await Xamarin.Essentials.SecureStorage.GetAsync(key);
        }

        private async Task SaveSerialized(string key, string serializedObject)
        {
            await Xamarin.Essentials.SecureStorage.SetAsync(key, serializedObject);
        }

        private bool RemoveSerialized(string key)
        {
            bool success = true;
            try
            {
                // Xamarin.Essentials.SecureStorage.Remove returns whether the key existed, but
                // that value is discarded here, so a key that was never stored still reports true.
                // Only a thrown exception turns the result false.
                Xamarin.Essentials.SecureStorage.Remove(key);
            }
            catch (System.Exception error)
            {
                success = false;
                // The failure is logged and swallowed so a removal problem never propagates to the
                // caller; the boolean result is the only signal.
                _logger.Error(MethodBase.GetCurrentMethod().Name, error);
            }

            return success;
        }
    }
}
