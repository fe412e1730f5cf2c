/*
 * Inputs for a symbol lookup: a Roslyn semantic model and a position in it, plus a target string
 * and a position in it.
 */
using Microsoft.CodeAnalysis;

namespace DebuggerShared.UI.CodeEditor
{
    public struct IntellisenseSymbolsLookupParams
    {
        public SemanticModel SemanticModel { get; set; }

        public int PositionInModel { get; set; }

        public string IntellisenseTargetString { get; set; }

        public int PositionInTargetString { get; set; }
    }
}
