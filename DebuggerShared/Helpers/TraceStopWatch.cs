/*
 * Times a block from construction to Dispose, as in a using statement, and logs the operation name
 * with the elapsed time. Elapsed can be read while the timer is still running.
 */
using System;
using System.Diagnostics;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Helpers
{
	public class TraceStopWatch : IDisposable
	{
		private readonly string _operation;
		private readonly Stopwatch _stopWatch;

		public TraceStopWatch( string operation )
		{
			_operation = operation;
			_stopWatch = new Stopwatch();
			_stopWatch.Start();
		}

		public TimeSpan Elapsed => _stopWatch.Elapsed;

		public void Dispose()
		{
			_stopWatch.Stop();
			var elapsed = _stopWatch.Elapsed;
			// Shows hundredths of a second, so 1234 ms prints as 00:00:01.23; whole days are not
			// shown.
			Logger.SolvaVex.InfoFormat( @"Spent {1:00}:{2:00}:{3:00}.{4:00} doing {0}" , _operation ,
				elapsed.Hours ,
				elapsed.Minutes ,
				elapsed.Seconds ,
				elapsed.Milliseconds / 10
			);
		}
	}
}
