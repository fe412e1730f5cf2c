using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// Tells whether an invocation is an operator of a LINQ chain (and so not its source).
    /// </summary>
    internal interface INotSourceFluentMethodFinder
    {
        bool IsSupportedInvocation(InvocationExpressionSyntax invocationExpression, SemanticModel semanticModel);
    }
}
