/*
 * Pairs the statement a value prediction applies to with the visualization result computed for it.
 * Both are set once in the constructor and only this class can change them.
 */
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Helpers;
namespace DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition
{
    internal class ValuePrecognitionAnalysis
    {
        public ValuePrecognitionAnalysis(SyntaxNode statement, StatementVisualizationResult result)
        {
            Result = result;
            Statement = statement;
        }

        public StatementVisualizationResult Result { get; private set; }
        public SyntaxNode Statement { get; private set; }
    }
}
