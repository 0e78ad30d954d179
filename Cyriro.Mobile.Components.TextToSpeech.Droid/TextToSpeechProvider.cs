/*
 * Speaks text through Android's text-to-speech engine, which is created on the first non-blank
 * Speak call. Until the engine reports its result through OnInit, requests wait in a pending list,
 * which is spoken in order on success and then dropped. After a successful start, Speak either
 * appends to the engine's queue or interrupts current speech first, and Dispose shuts the engine
 * down.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Speech.Tts;
using Cyriro.Mobile.Application.Support.Logging;
using System;
using System.Collections.Generic;

namespace Cyriro.Mobile.Components.TextToSpeech.Droid
{
    using TextToSpeech = Android.Speech.Tts.TextToSpeech;

    public class TextToSpeechProvider : Java.Lang.Object, ITextToSpeechProvider, TextToSpeech.IOnInitListener
    {
        private const int DelayAfterStoppingInProgressSpeech = 500;

        private readonly Context _context;
        private readonly ILogger _logger;

        /// <summary>
        /// Pending texts; it exists only from engine creation until a successful OnInit.
        /// </summary>
        private IList<string> _textToSpeakAfterInitializationComplete;
        private TextToSpeech _tts;
        /// <summary>
        /// Null while the engine is still starting; OnInit sets it, and Speak uses it to choose
        /// between holding, speaking and warning.
        /// </summary>
        private OperationResult? _ttsInitializationResult;

        public TextToSpeechProvider(Context context, ILogger logger)
        {
            _context = context;
            _logger = logger;
        }

        public void OnInit([GeneratedEnum] OperationResult status)
        {
            _logger.Info($"TTS - Initialization {status}");
            _ttsInitializationResult = status;

            // On failure the pending list stays unspoken, and later Speak calls end at the
            // warning.
            if (_ttsInitializationResult == OperationResult.Success && _textToSpeakAfterInitializationComplete != null)
            {
                _logger.Debug("TTS - Processing post-initialization text-to-speech queue");

                foreach (var text in _textToSpeakAfterInitializationComplete)
                {
                    _tts.Speak(text, QueueMode.Add, null, Guid.NewGuid().ToString());
                }
                _textToSpeakAfterInitializationComplete.Clear();
                _textToSpeakAfterInitializationComplete = null; 
            }
        }

        public void Speak(string text, bool addToQueue)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            if (_tts == null)
            {
                _logger.Info("TTS - Initializing TTS");
                _tts = new TextToSpeech(_context, this);
                // The first text starts the pending list whatever addToQueue says.
                _textToSpeakAfterInitializationComplete = new List<string> { text };
                return;
            }

            if (_ttsInitializationResult == null)
            {
                // Non-queued text replaces everything pending: pending ["a","b"] then Speak("c",
                // false) leaves ["c"].
                if (!addToQueue)
                {
                    _logger.Debug("TTS - Clearing post-initialization queue for new text");
                    _textToSpeakAfterInitializationComplete.Clear();
                }

                _logger.Debug("TTS - Adding text to post-initialization queue");
                _textToSpeakAfterInitializationComplete.Add(text);
                return;
            }

            if (_ttsInitializationResult == OperationResult.Success)
            {
                _logger.Debug(addToQueue ? "TTS - Adding to text-to-speech queue" : "TTS - Starting immediate text-to-speech playback");
                
                // Stop flushes the engine's queue, then 500 ms of silence is queued, so the new
                // text begins after a half-second pause.
                if (_tts.IsSpeaking && !addToQueue)
                {
                    _tts.Stop();
                    _tts.PlaySilentUtterance(DelayAfterStoppingInProgressSpeech, QueueMode.Add, Guid.NewGuid().ToString());
                }

                // Add is used in both modes because any flush was already done by Stop above.
                _tts.Speak(text, QueueMode.Add, null, Guid.NewGuid().ToString()); 
                return;
            }

            _logger.Warn("TTS - Unable to speak due to initialization failure");
        }

        public void Stop()
        {
            if (_tts != null)
            {
                _logger.Info("TTS - Stopping text-to-speech");
                _tts.Stop();
            }
        }

        /// <summary>
        /// The engine is stopped and shut down before the base class releases its native peer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_tts != null)
            {
                _tts.Stop();
                _tts.Shutdown();
                _tts.Dispose();
                _tts = null;
            }

            base.Dispose(disposing);
        }
    }
}
