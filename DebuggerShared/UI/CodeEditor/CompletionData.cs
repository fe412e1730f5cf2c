using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.UI.CodeEditor
{
    /// <summary>
    /// The symbols IntelliSense offers for the expression being typed, with that expression and the
    /// caret's place in it.
    /// </summary>
    public class CompletionData
    {
        public CompletionData(string targetString, int positionInTargetString, ExpressionSyntax expression, IEnumerable<ISymbol> symbols)
        {
            TargetString = targetString;
            PositionInTargetString = positionInTargetString;
            Expression = expression;
            Symbols = symbols;
        }

        public string TargetString { get; private set; }

        public int PositionInTargetString { get; private set; }

        public ExpressionSyntax Expression { get; private set; }

        public IEnumerable<ISymbol> Symbols { get; private set; }
    }
}
