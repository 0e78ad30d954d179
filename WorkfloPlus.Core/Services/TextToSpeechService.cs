/*
 * Wraps a text to speech provider with an on/off flag kept in key value storage and a disposed
 * flag kept per instance. Speak and Stop reach the provider only before disposal. Speak also needs
 * the stored flag set and non-blank text. Disposal stops speech, then disposes the provider when
 * it implements IDisposable.
 */
using System;
using Cyriro.Mobile.Components.KeyValueStorage;
using Cyriro.Mobile.Components.TextToSpeech;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Speaks through the platform text to speech provider while speech is enabled. The enabled
    /// flag lives in key value storage, so every instance sees the value set at login.
    /// </summary>
    public class TextToSpeechService : ITextToSpeechService
    {
        private const string TextToSpeechEnabledKey = "TextToSpeechEnabled";

        private readonly ITextToSpeechProvider _textToSpeechProvider;
        private readonly IKeyValueStorage _keyValueStorage;
        private bool _disposed;

        public TextToSpeechService(ITextToSpeechProvider textToSpeechProvider, IKeyValueStorage keyValueStorage)
        {
            _textToSpeechProvider = textToSpeechProvider;
            _keyValueStorage = keyValueStorage;
        }

        public bool IsTextToSpeechEnabled
        {
            // A missing key reads as false, so speech stays off until the flag has been saved
            // once.
            get => _keyValueStorage.ContainsKey(TextToSpeechEnabledKey) && _keyValueStorage.ReadObject<bool>(TextToSpeechEnabledKey);
            set
            {
                // The flag is saved even after disposal; only the provider call is skipped then.
                _keyValueStorage.SaveObject(TextToSpeechEnabledKey, value);

                // Turning speech off also silences whatever is being spoken.
                if (!value && !_disposed)
                {
                    _textToSpeechProvider.Stop();
                }
            }
        }

        public void Speak(string text, bool addToQueue)
        {
            // A disposed instance stays silent even while the stored flag is on, and blank text is
            // never sent.
            if (_disposed || string.IsNullOrWhiteSpace(text) || !IsTextToSpeechEnabled)
            {
                return;
            }

            _textToSpeechProvider.Speak(text, addToQueue);
        }

        public void Stop()
        {
            if (!_disposed)
            {
                _textToSpeechProvider.Stop();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // The flag is set before the provider is stopped, so a second Dispose returns early
            // even if Stop threw.
            _disposed = true;
            if (disposing)
            {
                _textToSpeechProvider.Stop();
                (_textToSpeechProvider as IDisposable)?.Dispose();
            }
        }
    }
}
