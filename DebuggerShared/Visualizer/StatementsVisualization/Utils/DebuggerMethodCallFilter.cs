/*
 * Decides which recorded method calls count as supported. It rejects null, implicit conversion
 * operators, the string == and != operators, and the LINQ methods listed as returning IEnumerable,
 * and it accepts everything else.
 */
using System.Linq;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Visualizer.StatementsVisualization.Utils
{
    internal class DebuggerMethodCallFilter : IMethodCallFilter
    {
        public bool IsSupportedMethod(IMethodCall methodCall)
        {
            if (methodCall == null)
            {
                return false;
            }

            return !IsImplicitConversion(methodCall)
                   && !IsStringEqualityCallOverload(methodCall)
                   && !IsLinqIteratorMethod(methodCall);
        }

        private bool IsImplicitConversion(IMethodCall methodCall)
        {
            // This is a substring match on the method name, so an implicit operator declared on
            // any type is caught.
            return methodCall.MethodName.Contains(".implicit operator ");
        }

        private bool IsStringEqualityCallOverload(IMethodCall methodCall)
        {
            return methodCall.MethodName == "string.operator ==" ||
                   methodCall.MethodName == "string.operator !=";
        }

        private bool IsLinqIteratorMethod(IMethodCall methodCall)
        {
            // A call is rejected if it matches any method in the shared list of LINQ methods.
            return RoslynTypeExtensions.LinqMethodsThatReturnIEnumerable.Value.Any(methodCall.IsCallToMethod);
        }
    }
}
