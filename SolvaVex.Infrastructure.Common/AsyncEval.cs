/*
 * Coordinates waiting on an asynchronous evaluation through a named manual-reset event: Reset
 * clears it and records a cancellation token, Set signals completion, and Wait blocks until
 * completion, cancellation or timeout.
 */
using System;
using System.Threading;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.Infrastructure.Common
{
    public class AsyncEval
    {
        public static string EvalError { get; set; }
        public static string ExceptionType { get; set; }
        public static string ExceptionStackTrace { get; set; }

        /// <summary>
        /// Manual reset keeps the event signalled after Set until the next Reset, so a later Wait
        /// returns at once.
        /// </summary>
        static readonly EventWaitHandle EvalFinished = new EventWaitHandle(false, EventResetMode.ManualReset, "predict_x64AndDump");

        private static CancellationToken _token;

        public static async void Reset(CancellationToken token)
        {
            _token = token;
            EvalFinished.Reset();
        }

        public static void Set()
        {
            EvalFinished.Set();
            _token = CancellationToken.None;
        }

        public static void Wait(int timeoutInSeconds = 10)
        {
            // Seconds become milliseconds capped at int.MaxValue (10 gives 10000); zero or
            // negative values pass unchanged.
            var timeoutInMilliseconds = timeoutInSeconds > 0 ? (int)Math.Min((long)timeoutInSeconds * 1000, int.MaxValue) : timeoutInSeconds;
            var result = WaitHandle.WaitAny(new[] {EvalFinished, _token.WaitHandle}, timeoutInMilliseconds);

            // Only waits longer than one second throw on timeout; a 1-second timeout returns
            // silently.
            if (timeoutInSeconds > 1 && result == WaitHandle.WaitTimeout)
            {
                var exception = new InvalidOperationException($"Timeout exceeded when waiting {timeoutInSeconds}s to async evaluation ");
                Logger.SolvaVex.Error($"Timeout exceeded when waiting to async evaluation", exception);
                throw exception;
            }
        }
    }
}
