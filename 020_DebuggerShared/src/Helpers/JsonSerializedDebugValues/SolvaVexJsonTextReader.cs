using System;
using System.Threading;
using SolvaVex.Newtonsoft.Json;

namespace DebuggerShared.Helpers.JsonSerializedDebugValues
{
    internal class SolvaVexJsonTextReader : JsonTextReader
    {
        EventWaitHandle _cancellationRequested;

        public System.IO.TextReader Reader { get; set; }

        public SolvaVexJsonTextReader(System.IO.TextReader reader, EventWaitHandle cancellationRequested) : base(reader)
        {
            Reader = reader;
            _cancellationRequested = cancellationRequested;
        }

        protected override int ReadData(bool append, int charsRequired)
        {
            if (_cancellationRequested.SafeWaitHandle.IsClosed || _cancellationRequested.WaitOne(0)) return base.ReadData(append, charsRequired);
            if (_isEndOfFile)
                return 0;

            // char buffer is full
            if (_charsUsed + charsRequired >= _chars.Length - 1)
            {
                if (append)
                {
                    // copy to new array either double the size of the current or big enough to fit required content
                    int newArraySize = Math.Max(_chars.Length * 2, _charsUsed + charsRequired + 1);

                    // increase the size of the buffer
                    char[] dst = new char[newArraySize];

                    BlockCopyChars(_chars, 0, dst, 0, _chars.Length);

                    _chars = dst;
                }
                else
                {
                    int remainingCharCount = _charsUsed - _charPos;

                    if (remainingCharCount + charsRequired + 1 >= _chars.Length)
                    {
                        // the remaining count plus the required is bigger than the current buffer size
                        char[] dst = new char[remainingCharCount + charsRequired + 1];

                        if (remainingCharCount > 0)
                            BlockCopyChars(_chars, _charPos, dst, 0, remainingCharCount);

                        _chars = dst;
                    }
                    else
                    {
                        // copy any remaining data to the beginning of the buffer if needed and reset positions
                        if (remainingCharCount > 0)
                            BlockCopyChars(_chars, _charPos, _chars, 0, remainingCharCount);
                    }

                    _lineStartPos -= _charPos;
                    _charPos = 0;
                    _charsUsed = remainingCharCount;
                }
            }

            int attemptCharReadCount = _chars.Length - _charsUsed - 1;

            int charsRead = _reader.Read(_chars, _charsUsed, attemptCharReadCount);

            //hack
            while (charsRead == 0)
            {
                if (!_cancellationRequested.SafeWaitHandle.IsClosed && !_cancellationRequested.WaitOne(0))
                {
                    Thread.Sleep(100);
                    charsRead = _reader.Read(_chars, _charsUsed, attemptCharReadCount);
                }
                else
                {
                    _isEndOfFile = true;
                    break;
                }
            }

            _charsUsed += charsRead;

            _chars[_charsUsed] = '\0';
            return charsRead;
        }

        protected override void HandleOverflow(out object numberValue, out JsonToken numberType)
        {
            var stringValue = this._stringReference.ToString();
            ulong num;
            if (ulong.TryParse(stringValue, out num))
            {
                numberValue = num;
                numberType = JsonToken.Integer;
            }
            else
            {
                decimal d;
                if (decimal.TryParse(stringValue, out d))
                {
                    numberValue = d;
                    numberType = JsonToken.Integer;
                }
                else
                {
                    base.HandleOverflow(out numberValue, out numberType);
                }
            }
        }
    }
}
