/*
 * Forwards speech requests, stop calls and the enabled flag to an injected text-to-speech service,
 * and disposes that service when the controller is disposed.
 */
using WorkfloPlus.Core.Services;

namespace WorkfloPlus.Core.Controllers
{
    public class TextToSpeechController : ITextToSpeechController, System.IDisposable
    {
        private readonly ITextToSpeechService _textToSpeechService;

        /// <summary>
        /// Reads and writes go straight to the service, so this controller keeps no separate copy
        /// of the flag.
        /// </summary>
        public bool IsTextToSpeechEnabled
        {
            get => _textToSpeechService.IsTextToSpeechEnabled;
            set => _textToSpeechService.IsTextToSpeechEnabled = value;
        }

        public TextToSpeechController(ITextToSpeechService textToSpeechService)
        {
            _textToSpeechService = textToSpeechService;
        }

        public void Speak(string text, bool addToQueue)
        {
            _textToSpeechService.Speak(text, addToQueue);
        }

        public void Stop()
        {
            _textToSpeechService.Stop();
        }


        public void Dispose()
        {
            System.GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Only the disposing path releases the service; the null-conditional call skips it if the
        /// constructor was given null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _textToSpeechService?.Dispose();
            }
        }

    }
}
