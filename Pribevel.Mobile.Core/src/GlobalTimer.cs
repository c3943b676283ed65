/*
 * A static stopwatch that times one labelled span at a time; a new Start overwrites both the label
 * and the running time.
 */
using System;
using System.Diagnostics;

namespace Pribevel.Mobile.Core
{
	public static class GlobalTimer
	{
		private	static				string				_message;
		private	static	readonly	Stopwatch			_stopwatch				=	new Stopwatch();


		public static void Start(string message)
		{
			_message			=	message;
			_stopwatch.Restart();
		}

		public static void Stop()
		{
			_stopwatch.Stop();
			// Prints the label and the elapsed seconds to the console.
			Console.WriteLine($"{_message}: {_stopwatch.Elapsed.TotalSeconds}. ");
		}
	}
}
