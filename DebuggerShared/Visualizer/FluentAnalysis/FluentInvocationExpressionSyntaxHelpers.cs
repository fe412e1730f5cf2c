using System;
using System.Collections.Generic;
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

        /// <summary>
        /// The calls of a chain of LINQ operators that ends in invocation, from the innermost out, and the source they
        /// start from: a call belongs to the chain while it is an extension-method call whose method and receiver isOperator accepts.
        /// </summary>
        public static List<InvocationExpressionSyntax> GetOperatorChain(this InvocationExpressionSyntax invocation, SemanticModel semanticModel,
            Func<IMethodSymbol, ExpressionSyntax, bool> isOperator, out ExpressionSyntax source)
        {
            var calls = new List<InvocationExpressionSyntax>();
            source = invocation;
            while (source is InvocationExpressionSyntax call && call.Expression is MemberAccessExpressionSyntax memberAccess &&
                   semanticModel.GetSymbolInfo(call).Symbol is IMethodSymbol method && method.ReducedFrom != null && isOperator(method, memberAccess.Expression))
            {
                calls.Insert(0, call);
                source = memberAccess.Expression;
            }

            return calls;
        }

        /// <summary>
        /// <see cref="GetOperatorChain"/> for the operators of System.Linq.Enumerable and the other extension methods over an IEnumerable&lt;T&gt; (the user's own).
        /// </summary>
        public static List<InvocationExpressionSyntax> GetEnumerableOperatorChain(this InvocationExpressionSyntax invocation, SemanticModel semanticModel, out ExpressionSyntax source) =>
            invocation.GetOperatorChain(semanticModel, (method, receiver) => method.ContainingType.ToDisplayString() == "System.Linq.Enumerable" || method.ReducedFrom.Parameters[0].Type.IsGenericIEnumerable(), out source);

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
