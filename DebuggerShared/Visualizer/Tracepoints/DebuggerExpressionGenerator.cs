/*
 * Builds tracepoint messages and reads them back. GetExpression writes the header with the
 * revision, wraps each {expression} between the two value marks and ends with the call stack
 * keyword. IsTracepointMessage and GetIdFromMessage read only the header, and
 * ExtractMessageFromRecievedMessage cuts out the text between the header and the call stack
 * marker. BuildMessage splits that text at the value marks, and ConvertParsedMessageToRawMessage
 * removes the marks to give plain text.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DebuggerShared.Visualizer.Tracepoints
{
    /// <summary>
    /// Turns the message a user writes for a tracepoint ("x = {x}") into the message Visual Studio
    /// prints when the tracepoint is hit, and reads the printed text back: the tracepoint's revision
    /// number, the message with each evaluated value marked, and the call stack.
    /// Printed form: SolvaVexTracepoint#{revision}#{message with each {expression} between ValueStart
    /// and ValueEnd}#CallStack#$CALLSTACK
    /// </summary>
    public static class DebuggerExpressionGenerator
    {
        private const string TracepointMarker = "SolvaVexTracepoint#";
        private const string CallStackMarker = "#CallStack#";
        private const char ValueStart = '\u2039';
        private const char ValueEnd = '\u203A';

        /// <summary>
        /// Anchored at the start: the marker, then digits captured as group 1, then '#', so text
        /// where the marker appears later is not treated as a tracepoint message.
        /// </summary>
        private static readonly Regex Header = new Regex("^" + TracepointMarker + @"(\d+)#", RegexOptions.Compiled);
        /// <summary>
        /// Matches a brace pair with no braces inside and no backslash just before the opening
        /// brace, so in "a \{b} {c}" only {c} is wrapped.
        /// </summary>
        private static readonly Regex Expression = new Regex(@"(?<!\\)\{[^{}]*\}", RegexOptions.Compiled);

        public static string GetExpression(int revisionNumber, string message)
        {
            // A null message counts as empty. For revision 3 and "x = {x}", the result is the
            // marker, "3#x = ", then {x} between ValueStart and ValueEnd, then the call stack
            // marker and $CALLSTACK, which the debugger expands when it prints.
            var messageWithMarkedValues = Expression.Replace(message ?? string.Empty, m => ValueStart + m.Value + ValueEnd);
            return TracepointMarker + revisionNumber.ToString(CultureInfo.InvariantCulture) + "#" + messageWithMarkedValues + CallStackMarker + "$CALLSTACK";
        }

        public static string ConvertParsedMessageToRawMessage(string parsedMessage)
        {
            if (!IsTracepointMessage(parsedMessage))
            {
                return parsedMessage;
            }
            return ExtractMessageFromRecievedMessage(parsedMessage).Replace(ValueStart.ToString(), string.Empty).Replace(ValueEnd.ToString(), string.Empty);
        }

        public static bool IsTracepointMessage(string message)
        {
            return message != null && Header.IsMatch(message);
        }

        public static int? GetIdFromMessage(string message)
        {
            // NumberStyles.None accepts digits only. A missing header gives null, and so does a
            // revision too large for int, because TryParse fails on it.
            var match = message == null ? null : Header.Match(message);
            int id;
            if (match == null || !match.Success || !int.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out id))
            {
                return null;
            }
            return id;
        }

        public static string ExtractMessageFromRecievedMessage(string message)
        {
            var match = Header.Match(message);
            // Without a header the text starts at 0, and without the call stack marker it runs to
            // the end; trailing CR and LF are trimmed.
            var start = match.Success ? match.Length : 0;
            var end = message.IndexOf(CallStackMarker, start, System.StringComparison.Ordinal);
            return (end < 0 ? message.Substring(start) : message.Substring(start, end - start)).TrimEnd('\r', '\n');
        }

        public static string GetCallStackFromMessage(string message)
        {
            var index = message.IndexOf(CallStackMarker, System.StringComparison.Ordinal);
            return index < 0 ? null : message.Substring(index + CallStackMarker.Length);
        }

        /// <summary>
        /// Splits a printed message into its text and its evaluated values.
        /// </summary>
        public static IEnumerable<TracepointMessageSegment> BuildMessage(string message)
        {
            var start = 0;
            while (start < message.Length)
            {
                // Writing ValueStart and ValueEnd as brackets, "a [5] b" yields "a " as text, "5"
                // as a value and " b" as text. A value with no closing mark runs to the end of the
                // message, and an empty message yields no segments.
                var valueStart = message.IndexOf(ValueStart, start);
                if (valueStart < 0)
                {
                    yield return new TracepointMessageSegment(message.Substring(start), false);
                    yield break;
                }
                if (valueStart > start)
                {
                    yield return new TracepointMessageSegment(message.Substring(start, valueStart - start), false);
                }
                var valueEnd = message.IndexOf(ValueEnd, valueStart + 1);
                if (valueEnd < 0)
                {
                    valueEnd = message.Length;
                }
                yield return new TracepointMessageSegment(message.Substring(valueStart + 1, valueEnd - valueStart - 1), true);
                start = valueEnd + 1;
            }
        }
    }
}
