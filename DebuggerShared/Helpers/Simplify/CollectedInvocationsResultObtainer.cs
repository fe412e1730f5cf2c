/*
 * Supplies the return values of method and property calls from results a
 * DebuggerMethodCallCollector has already recorded, instead of evaluating the calls again.
 * GetInvocationReturnValue tries the symbol as a method first and then as a property. Each path
 * asks the collector whether it collects calls to that symbol and, if it does, dequeues the
 * expected recorded call from the results for the given language service. Because results are
 * dequeued, each lookup uses up one recorded call, so lookups must follow the order of the calls.
 */
using System.Windows;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.StatementsVisualization.Utils;
using EnvDTE90a;
using Microsoft.CodeAnalysis;
using ProfilingServerShared;

namespace DebuggerShared.Helpers.Simplify
{
    internal class CollectedInvocationsResultObtainer : IInvocationResultObtainer
    {
        private ILanguageServiceVersionSpecific _languageService;
        private readonly DebuggerMethodCallCollector _methodCallCollector;

        public CollectedInvocationsResultObtainer(DebuggerMethodCallCollector methodCallCollector, ILanguageServiceVersionSpecific languageService)
        {
            _methodCallCollector = methodCallCollector;
            _languageService = languageService;
        }


        public virtual IDataValue GetInvocationReturnValue(SemanticModel model, ISymbol s, SyntaxNode n)
        {
            if (s == null) return null;

            // The casts yield null for the other kind, so a symbol that is neither a method nor a
            // property falls through both and returns null.
            return 
                TraceMethod(s as IMethodSymbol) ??
                TraceProperty(s as IPropertySymbol);
        }



        private IDataValue TraceMethod(IMethodSymbol method)
        {
            // Void methods have no return value to show, and delegate Invoke calls are excluded as
            // well.
            if (method == null || method.MethodKind == MethodKind.DelegateInvoke || method.ReturnsVoid)
            {
                return null;
            }

            if (_methodCallCollector.CollectsCallsTo(method))
            {
                // The dequeue removes the result, so asking twice for the same call uses up two
                // recorded calls.
                var result = _methodCallCollector.GetResults(_languageService).DequeueExpectedMethodCall(method, true);
                return result.ReturnValue;
            }
            else
            {
                return null;
            }
        }

        private IDataValue TraceProperty(IPropertySymbol property)
        {
            if (property == null) return null;

            if (_methodCallCollector.CollectsCallsTo(property))
            {
                var result = _methodCallCollector.GetResults(_languageService).DequeueExpectedMethodCall(property, true);
                return result.ReturnValue;
            }
            else
            {
                return null;
            }
        }
    }
}
