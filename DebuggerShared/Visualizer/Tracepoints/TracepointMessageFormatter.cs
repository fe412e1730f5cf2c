/*
 * Builds the text shown for a tracepoint: its raw message followed, after a run of spaces, by a
 * short location chosen by the location's type.
 */
using System.IO;
using System.Linq;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Tracepoints;

namespace DebuggerShared.Visualizer.TracePoints
{
    public static class TracepointMessageFormatter
    {
        public static string GetTracepointDisplayText(TracepointInfo tracepoint)
        {
            if (tracepoint == null || tracepoint.Location == null) return string.Empty;
            // Function locations give the last two dotted name segments, and file locations give
            // file name, line and column. Any other type gives an empty string, so only the raw
            // message is returned; a null tracepoint or location gives an empty string.
            var locationString = new SwitchOnType<BreakpointLocation, string>(tracepoint.Location)
                .Case<FunctionBreakpointLocation>(GetFunctionBreakpointLocationString)
                .Case<FileBreakpointLocation>(GetFileBreakpointLocationString)
                .Default(arg => string.Empty);
            return string.IsNullOrWhiteSpace(locationString)
                ? tracepoint.RawMessage
                : $"{tracepoint.RawMessage}       {locationString}";
        }

        private static string GetFunctionBreakpointLocationString(FunctionBreakpointLocation location)
        {
            // Example: "A.B.C.Method" splits into four parts, and the last two are kept in order,
            // giving "C.Method"; a name without dots is returned unchanged.
            return string.Join(".",
                location.FunctionName.Split('.').Reverse().Take(2).Reverse());
        }

        private static string GetFileBreakpointLocationString(FileBreakpointLocation location)
        {
            return $"{Path.GetFileName(location.File)} Ln: {location.FileLine}, Col: {location.FileColumn}";
        }
    }
}
