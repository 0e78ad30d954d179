/*
 * Speaks text, optionally added to a queue, with an enable flag, a stop call and disposal.
 */
using System;
namespace WorkfloPlus.Core.Services
{
	public interface ITextToSpeechService : IDisposable
	{
		bool IsTextToSpeechEnabled { get; set; }

		void Speak(string text, bool addToQueue);

		void Stop();
	}
}
