/*
 * Reads JSON from a file another process may still be writing. At the end of the data, reads poll
 * every 100 ms until the cancellation handle is signaled or closed, and integers too big for long
 * become ulong or decimal.
 */
using System;
using System.Numerics;
using System.Threading;
using Newtonsoft.Json;

namespace DebuggerShared.Helpers.JsonSerializedDebugValues
{
    internal class SolvaVexJsonTextReader : JsonTextReader
    {
        EventWaitHandle _cancellationRequested;

        /// <summary>
        /// The underlying reader as passed in, not the waiting wrapper given to the base class.
        /// </summary>
        public System.IO.TextReader Reader { get; set; }

        public SolvaVexJsonTextReader(System.IO.TextReader reader, EventWaitHandle cancellationRequested) : base(new WaitingTextReader(reader, cancellationRequested))
        {
            Reader = reader;
            _cancellationRequested = cancellationRequested;
        }

        /// <summary>
        /// The debuggee may still be writing the file: at its end the reader waits for more data until
        /// cancellation is requested (through WaitingTextReader).
        /// </summary>
        private class WaitingTextReader : System.IO.TextReader
        {
            private readonly System.IO.TextReader _reader;
            private readonly EventWaitHandle _cancellationRequested;

            public WaitingTextReader(System.IO.TextReader reader, EventWaitHandle cancellationRequested)
            {
                _reader = reader;
                _cancellationRequested = cancellationRequested;
            }

            public override int Peek() => _reader.Peek();

            /// <summary>
            /// A closed handle counts as cancelled, so WaitOne is never called on a disposed
            /// handle. WaitOne(0) on an auto-reset event consumes the signal it observes.
            /// </summary>
            private bool IsCancellationRequested => _cancellationRequested.SafeWaitHandle.IsClosed || _cancellationRequested.WaitOne(0);

            /// <summary>
            /// Returns 0 only once cancellation has been seen, so the JSON parser treats the end of
            /// the file as final only then.
            /// </summary>
            public override int Read(char[] buffer, int index, int count)
            {
                int charsRead;

                //hack
                while ((charsRead = _reader.Read(buffer, index, count)) == 0 && !IsCancellationRequested)
                {
                    Thread.Sleep(100);
                }

                return charsRead;
            }

            public override int Read()
            {
                var buffer = new char[1];
                // Maps "no character" to -1, as TextReader.Read() expects at the end.
                return Read(buffer, 0, 1) == 0 ? -1 : buffer[0];
            }
        }

        /// <summary>
        /// An integer too big for long is read as ulong, or else as decimal, rather than as BigInteger.
        /// </summary>
        public override bool Read()
        {
            // For example, 18446744073709551615 becomes a ulong and 18446744073709551616 becomes a
            // decimal. A value outside decimal's range stays a BigInteger.
            if (!base.Read())
            {
                return false;
            }

            if (TokenType == JsonToken.Integer && Value is BigInteger big)
            {
                if (big >= ulong.MinValue && big <= ulong.MaxValue)
                {
                    SetToken(JsonToken.Integer, (ulong)big, false);
                }
                else if (big >= (BigInteger)decimal.MinValue && big <= (BigInteger)decimal.MaxValue)
                {
                    SetToken(JsonToken.Integer, (decimal)big, false);
                }
            }

            return true;
        }
    }
}
