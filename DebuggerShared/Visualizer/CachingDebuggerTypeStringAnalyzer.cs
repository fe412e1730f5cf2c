/*
 * Wraps `DebuggerTypeStringAnalyzer` with a per-instance cache that maps each type string to its
 * resolved `TypeInfo`.
 */
using System.Collections.Concurrent;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer
{
    public class CachingDebuggerTypeStringAnalyzer : DebuggerTypeStringAnalyzer
    {
        private readonly ConcurrentDictionary<string, TypeInfo> _findTypeResults = new ConcurrentDictionary<string, TypeInfo>();

        public CachingDebuggerTypeStringAnalyzer(SemanticModel model, int debuggerPosition) : base(model, debuggerPosition)
        {
        }

        public override TypeInfo GetTypeInfo(string typeInCSharp)
        {
            // `base.GetTypeInfo` runs the uncached lookup. The pair and method-name overloads of
            // the base call the virtual single-string method, so they also go through this cache.
            return _findTypeResults.GetOrAdd(typeInCSharp, base.GetTypeInfo);
        }
    }
}
