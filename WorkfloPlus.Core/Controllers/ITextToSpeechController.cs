/*
 * Declares disposable speech output that can be toggled, spoken and stopped.
 */
using System;

namespace WorkfloPlus.Core.Controllers
{
	public interface ITextToSpeechController : IDisposable
	{
		bool IsTextToSpeechEnabled { get; set; }

		void Speak(string text, bool addToQueue);

		void Stop();
	}
}
