/*
 * Gets an invocation's result by evaluating the invocation's source text in the debugger with side
 * effects allowed, limited by the Simplify timeout. Methods that return void yield null without
 * any evaluation.
 */
using DebuggerShared.Helpers.Simplify;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using ProfilingServerShared;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Hud.Implementation.Precognition
{
    internal class ObliviousInvocationResultObtainer : IInvocationResultObtainer
    {
        private readonly EnvDTE90a.Debugger4 _debugger;

        public ObliviousInvocationResultObtainer(EnvDTE90a.Debugger4 debugger)
        {
            _debugger = debugger;
        }

        public virtual IDataValue GetInvocationReturnValue(SemanticModel model, ISymbol s, SyntaxNode n)
        {
            var methodSymbol = s as IMethodSymbol;
            if (methodSymbol != null && methodSymbol.ReturnsVoid) return null;

            // Line feeds are removed so a call written over several lines reaches the evaluator as
            // one line. Carriage returns are kept.
            var expression = n.AugmentToString().Replace("\n", string.Empty);
            return Extension_Methods.DebuggerExtensions.EvaluateWithSideEffects(_debugger, expression, Consts.SimplifyTimeoutMs);
        }
    }
}
