using System.Collections.Generic;
using DebuggerShared.Visualizer.FluentAnalysis;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    /// <summary>
    /// The names the program gives columns of its own (not the user's expressions): the conditional
    /// search results column and the LINQ analysis columns. A column keeps such a name when its
    /// value is replaced by the serialised one.
    /// </summary>
    internal static class SpecializedColumnsNames
    {
        public const string ConditionalSearchResults = " ";

        public static readonly HashSet<string> AllSpecializedNames = new HashSet<string>
        {
            ConditionalSearchResults,
            "Source",
            "Result",
            ConsumedProducedWithOrderState.ResultOrderColumnTitle
        };
    }
}
