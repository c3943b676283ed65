/*
 * Times a using block: construction starts the stopwatch, and Dispose prints the message with the
 * elapsed seconds to the console.
 */
using System;
using System.Diagnostics;

namespace Pribevel.Mobile.Core
{
	public class TimerWrapper : IDisposable
	{
		private	readonly	string				_message;
		private	readonly	Stopwatch			_stopwatch				=	new Stopwatch();


		public TimerWrapper(string message)
		{
			_message			=	message;
			_stopwatch.Start();
		}

		public void Dispose()
		{
			_stopwatch.Stop();
			Console.WriteLine($"{_message}: {_stopwatch.Elapsed.TotalSeconds}. ");	
		}
	}
}
