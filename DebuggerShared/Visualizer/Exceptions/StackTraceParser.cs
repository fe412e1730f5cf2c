/*
 * Turns a stack trace string into StackTraceElements by walking the matches of one compiled regex
 * lazily. Each match becomes one frame when its method group matched, so text between frames such
 * as "at" or blank lines is skipped. Null or empty input yields no frames.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DebuggerShared.Visualizer.Exceptions
{
    public static class StackTraceParser
    {
        public static IEnumerable<StackTraceElement> Parse(string errorStackTrace)
        {
            if (string.IsNullOrEmpty(errorStackTrace))
            {
                yield break;
            }

            var matches = StackTraceRegex.RegexExpression.Match(errorStackTrace);
            for (; matches.Success; matches = matches.NextMatch())
            {
                var frame = CreateFrame(matches);
                if (frame != null)
                {
                    yield return frame;
                }
            }
        }

        static StackTraceElement CreateFrame(Match match)
        {
            var methodGroup = match.Groups[StackTraceLineGroup.MethodSignature];
            if (methodGroup.Success)
            {
                int lineNumber;
                var lineGroup = match.Groups[StackTraceLineGroup.LineNumber];
                // The line is null when the group did not match or its digits do not fit in an
                // int.
                var maybeLineNumber = lineGroup.Success && int.TryParse(lineGroup.Value, out lineNumber)
                    ? (int?)lineNumber
                    : null;

                // An unmatched path group has an empty Value, so such frames get an empty
                // SourceFile.
                var filePath = match.Groups[StackTraceLineGroup.SourceFile].Value;
                
                return new StackTraceElement(
                        methodGroup.Value, 
                        filePath, 
                        maybeLineNumber);
            }

            return null;
        }

        private static class StackTraceLineGroup
        {
            // A string of the form declaringType.methodName[T,P](p1,p2,p3)
            internal const string MethodSignature = "type";
            internal const string SourceFile = "filepath";
            internal const string LineNumber = "line";
        }
    }

    static class StackTraceRegex
    {
        private static readonly Regex _regex;
        static StackTraceRegex()
        {
            _regex = new Regex(
                @"(?<type>[^\s()]+\([^()]*\))(?:(?:\s*\S*\s*(?<filepath>([a-zA-Z]:\\|\\\\)[^\\][^\/\:\*\?\""\<\>\|]*))(?:\s*\:?\s*\w*\s*(?<line>\d+))?)?",
                RegexOptions.Multiline |
                RegexOptions.Compiled |
                RegexOptions.CultureInvariant |
                RegexOptions.ExplicitCapture);
        }

        internal static Regex RegexExpression => _regex;
    }
}
