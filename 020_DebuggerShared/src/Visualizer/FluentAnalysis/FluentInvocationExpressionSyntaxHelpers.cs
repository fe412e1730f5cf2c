using System.Linq;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    internal static class FluentInvocationExpressionSyntaxHelpers
    {
        public static bool IsExtentionsMethodInvocation(this InvocationExpressionSyntax invocationExpression, SemanticModel semanticModel)
        {
            // We can assume that we are only getting extention methods on enumerables, since this analysis is being done only on Linq-To-Objects

            if (!(semanticModel.GetSymbolInfo(invocationExpression.Expression).Symbol is IMethodSymbol methodInvocationReplicatedSymbol 
                && methodInvocationReplicatedSymbol.IsExtensionMethod && methodInvocationReplicatedSymbol.MethodKind == MethodKind.ReducedExtension))
                return false;

            var methodInvocationOriginalSymbol = methodInvocationReplicatedSymbol.OriginalDefinition;
            if (methodInvocationOriginalSymbol.ReducedFrom == null)
                return false;

            var firstParameter = methodInvocationOriginalSymbol.ReducedFrom.Parameters.FirstOrDefault();
            if (firstParameter == null)
                return false;

            if (firstParameter.Type.IsGenericIEnumerable())
                return true;

            if (firstParameter.Type.Name == "IOrderedEnumerable")
                return true;

            return false;
        }

        public static bool IsReturnTypeImplementIEnumerableOfT(this InvocationExpressionSyntax invocationExpression, SemanticModel semanticModel)
        {
            if (!(semanticModel.GetSymbolInfo(invocationExpression.Expression).Symbol is IMethodSymbol methodInvocationReplicatedSymbol))
                return false;
            var methodInvocationOriginalSymbol = methodInvocationReplicatedSymbol.OriginalDefinition;
            return methodInvocationOriginalSymbol.ReturnType.IsGenericIEnumerable() ||
                    methodInvocationOriginalSymbol.ReturnType.AllInterfaces.Any(i => i.IsGenericIEnumerable()); // IOrderedEnumerable<>
        }

        public static InvocationExpressionSyntax GetParentInvocation(InvocationExpressionSyntax invocationNode)
        {
            SyntaxNode parentNode = invocationNode.Parent;

            if (parentNode is ParenthesizedExpressionSyntax parenthesizedExpression)
            {
                parentNode = GetParenthesizedExpressionSyntaxParent(parenthesizedExpression);
            }

            if (!(parentNode is MemberAccessExpressionSyntax memberAccessSyntax))
                return null;

            return memberAccessSyntax.Parent as InvocationExpressionSyntax;
        }

        private static SyntaxNode GetParenthesizedExpressionSyntaxParent(ParenthesizedExpressionSyntax parenthesizedExpression)
        {
            // Parent of this kind of parenthesized expression can be also a ParenthesizedExpressionSyntax
            if (parenthesizedExpression.Parent is ParenthesizedExpressionSyntax parenthesized)
            {
                return GetParenthesizedExpressionSyntaxParent(parenthesized);
            }

            return parenthesizedExpression.Parent;
        }
    }
}
