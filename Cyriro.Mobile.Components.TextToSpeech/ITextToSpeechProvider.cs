/*
 * Contract for speaking text aloud, with a flag about queuing, and for stopping speech.
 */
namespace Cyriro.Mobile.Components.TextToSpeech
{
    public interface ITextToSpeechProvider
    {
        void Speak(string text, bool addToQueue);

        void Stop();
    }
}
