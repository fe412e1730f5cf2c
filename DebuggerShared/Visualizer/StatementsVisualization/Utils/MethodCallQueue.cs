using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer.StatementsVisualization.Utils
{
    /// <summary>
    /// The calls a step reported, in the order they returned. Each lookup takes the first call
    /// to the expected method or property out of the queue, so lookups must follow call order.
    /// </summary>
    internal class MethodCallQueue
    {
        private readonly List<IMethodCall> _calls;

        public MethodCallQueue(IEnumerable<IMethodCall> calls)
        {
            _calls = calls.ToList();
        }

        /// <summary>
        /// With skipUnexpectedCalls, calls recorded before the match (calls the statement's syntax
        /// doesn't show, such as ones made inside a getter) are dropped along with it.
        /// </summary>
        public IMethodCall DequeueExpectedMethodCall(ISymbol expected, bool skipUnexpectedCalls)
        {
            var index = _calls.FindIndex(c => IsCallTo(c, expected));
            if (index < 0)
            {
                throw new InvalidOperationException($"No recorded call to '{expected}'");
            }
            var call = _calls[index];
            _calls.RemoveRange(skipUnexpectedCalls ? 0 : index, skipUnexpectedCalls ? index + 1 : 1);
            return call;
        }

        private static bool IsCallTo(IMethodCall call, ISymbol expected)
        {
            return expected is IPropertySymbol property
                ? call.IsCallToProperty(property)
                : call.IsCallToMethod((IMethodSymbol)expected);
        }
    }
}
