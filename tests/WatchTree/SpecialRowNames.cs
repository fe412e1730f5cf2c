using DebuggerShared;

namespace Tests.WatchTree
{
    /// <summary>DebugValue classifies its row by the debugger's names of the special rows, which the package sets at start.</summary>
    internal static class SpecialRowNames
    {
        internal static void SetAsThePackageDoes()
        {
            VisualStudioLocalizedStrings.DynamicView = "Dynamic View";
            VisualStudioLocalizedStrings.NonPublicMembers = "Non-Public members";
            VisualStudioLocalizedStrings.StaticMembers = "Static members";
            VisualStudioLocalizedStrings.RawView = "Raw View";
            VisualStudioLocalizedStrings.ResultsView = "Results View";
        }
    }
}
