/*
 * Converts Roslyn source locations into debugger positions and file locations, keeping only where
 * each span starts.
 */
using SolvaVex.Infrastructure.Common.Services;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Services
{
    public static class LocationExtensions
    {
        public static DebuggerPosition ToDebuggerPosition(this Location location)
        {
            return new DebuggerPosition(location.GetLineSpan().StartLinePosition);
        }

        public static FileLocation ToFileLocation(this Location location)
        {
            // Returns null for metadata or empty locations; IsInSource guarantees SourceTree is
            // non-null before FilePath is read.
            return location.IsInSource ? new FileLocation(location.ToDebuggerPosition(), location.SourceTree.FilePath) : null;
        }
    }
}
