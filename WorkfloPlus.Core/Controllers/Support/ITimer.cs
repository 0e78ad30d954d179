/*
 * Mirrors the Elapsed event, Interval, AutoReset, Enabled, Start and Stop of System.Timers.Timer
 * behind a disposable interface.
 */
using System;
using System.Timers;

namespace WorkfloPlus.Core.Controllers.Support
{
	public interface ITimer : IDisposable
	{
		event ElapsedEventHandler Elapsed;

		double Interval { get; set; }

		bool AutoReset { get; set; }

		bool Enabled { get; set; }

		void Start();

		void Stop();
	}
}
