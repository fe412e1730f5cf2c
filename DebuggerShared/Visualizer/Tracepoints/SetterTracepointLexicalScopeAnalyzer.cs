/*
 * Judges scope by plain text prefix: any expression starting with "this" or "value" counts as in
 * scope, and every other expression does not.
 */
using System;
using DebuggerShared.Services;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Visualizer.Tracepoints
{
    public class SetterTracepointLexicalScopeAnalyzer : ITracepointLexicalScopeAnalyzer
    {
        public bool IsExpressionInScope(string expression)
        {
            return expression.StartsWith("this") || expression.StartsWith("value");
        }
    }
}
