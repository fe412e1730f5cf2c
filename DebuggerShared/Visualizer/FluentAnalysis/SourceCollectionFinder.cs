/*
 * Finds the collection a fluent LINQ chain starts from by walking inward through the receivers of
 * nested member-access invocations. The semantic model decides at each step whether the receiver
 * can be an enumerable source. FindSourceCollection drives the walk, the FindChild overloads take
 * the expression left of the dot and strip parentheses, and CanBeSourceCollection with its helpers
 * classifies a node by its resolved symbol or type. A FluentExpressionSyntaxRewriterAssertion
 * built from the same expression and model decides whether each invocation may be looked into.
 * Nodes flagged as IQueryable are excluded unless the caller asks for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Shared.Extensions;
using DebuggerShared.Roslyn;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    class SourceCollectionFinder 
    {
        private readonly InvocationExpressionSyntax _fluentExpressionSyntax;
        private readonly FluentExpressionSyntaxRewriterAssertion _rewriterAssertion;
        private readonly SemanticModel _semanticModel;

        /// <summary>
        /// Null arguments throw; the assertion is built from the same invocation and semantic model
        /// given here.
        /// </summary>
        public SourceCollectionFinder(InvocationExpressionSyntax fluentExpressionSyntax,SemanticModel semanticModel)
        {
            if (fluentExpressionSyntax == null)
                throw new ArgumentNullException("fluentExpressionSyntax");
            if(semanticModel == null)
                throw new ArgumentNullException("semanticModel");

            _fluentExpressionSyntax = fluentExpressionSyntax;
            _rewriterAssertion = new FluentExpressionSyntaxRewriterAssertion(fluentExpressionSyntax, semanticModel);
            _semanticModel = semanticModel;
        }

        /// <summary>
        /// Walks inward while the current invocation should be visited and its receiver can be a
        /// source. For list.Where(a).Select(b), the walk starts at Select; the receiver
        /// list.Where(a) qualifies and has its own receiver list, so the walk moves to Where. Then
        /// list qualifies and, not being an invocation, is returned. A receiver invocation with no
        /// member-access receiver, such as GetItems(), is returned itself, and when the condition
        /// fails the current invocation is returned.
        /// </summary>
        public SyntaxNode FindSourceCollection(bool includeIQueryable)
        {
            var currentInvocation = _fluentExpressionSyntax;
            var child = FindChild(currentInvocation);

            while (_rewriterAssertion.NodeShouldBeVisited(currentInvocation) && CanBeSourceCollection(child, includeIQueryable))
            {
                var nextInvocation = child as InvocationExpressionSyntax;
                if (nextInvocation == null)
                    return child;

                if (FindChild(nextInvocation) == null)
                    return nextInvocation;
                
                currentInvocation = nextInvocation;
                child = FindChild(currentInvocation);
            }

            return currentInvocation;
        }

        /// <summary>
        /// Returns null when the call is not made through member access, as with a bare Foo(); for
        /// (x).Where(...) it returns x.
        /// </summary>
        private SyntaxNode FindChild(InvocationExpressionSyntax invocation)
        {
            var expression = invocation.Expression as MemberAccessExpressionSyntax;
            if (expression == null)
                return null;

            var parenthesizedExpressionSyntax = expression.Expression as ParenthesizedExpressionSyntax;

            return parenthesizedExpressionSyntax != null
                ? FindChild(parenthesizedExpressionSyntax)
                : expression.Expression;
        }

        /// <summary>
        /// Recurses through any depth of nesting, so ((x)) also gives x.
        /// </summary>
        private SyntaxNode FindChild(ParenthesizedExpressionSyntax parenthesizedExpressionSyntax)
        {
            var descendantParenthesizedExpressionSyntax = parenthesizedExpressionSyntax.Expression as ParenthesizedExpressionSyntax;
            return descendantParenthesizedExpressionSyntax != null
                ? FindChild(descendantParenthesizedExpressionSyntax)
                : parenthesizedExpressionSyntax.Expression;
        }

        /// <summary>
        /// Returns true when the call cannot be resolved to a method, or when it resolves to a
        /// method declared outside System.Linq.Enumerable.
        /// </summary>
        private bool MustBeSourceCollection(InvocationExpressionSyntax invocationNode, bool includeIQueryable)
        {
            var symbol = _semanticModel.GetSymbolInfo(invocationNode.Expression).Symbol as IMethodSymbol;

            if (symbol == null)
                return true;

            var containingType = symbol.OriginalDefinition.ContainingSymbol.ToDisplayString();
            // Builds the full name System.Linq.Enumerable, which is compared with the display
            // string of the method's containing type.
            var containingTypeOfEnumerable = typeof(Enumerable).Namespace + "." + typeof(Enumerable).Name;

            return containingType != containingTypeOfEnumerable;
        }

        private bool CanBeSourceCollection(SyntaxNode syntaxNode, bool includeIQueryable)
        {
            // With includeIQueryable false, nodes flagged by IsIQueryableType or
            // IsIQueryableInvocationExpression are rejected before any enumerable check.
            if (!includeIQueryable)
            {
                if (syntaxNode.IsIQueryableType(_semanticModel))
                    return false;

                if (syntaxNode.IsIQueryableInvocationExpression(_semanticModel))
                    return false;
            }

            // An invocation passes early when it calls Enumerable.Range, Repeat or Empty, or when
            // its method returns IEnumerable<T> or a type implementing it; anything else falls to
            // IsGenericEnumerable.
            var invocationSyntax = syntaxNode as InvocationExpressionSyntax;

            if (invocationSyntax != null )
            {
                if (IsLinqCollectionGenerator(invocationSyntax))
                    return true;

                if (ImplementEnumerableInterface(invocationSyntax))
                    return true;
            }

            return IsGenericEnumerable(syntaxNode);
        }

        private bool IsLinqCollectionGenerator(InvocationExpressionSyntax invocationNode)
        {
            var symbol = _semanticModel.GetSymbolInfo(invocationNode.Expression).Symbol as IMethodSymbol;
            if (symbol == null)
                return false;

            // OriginalDefinition maps a constructed generic call such as Repeat<int> back to its
            // declaration, whose containing type is then compared by name.
            var enumerableMethodSymbol = symbol.OriginalDefinition;
            var enumerableSymbol = enumerableMethodSymbol.ContainingSymbol.ToDisplayString();

            var containingTypeOfEnumerable = typeof(Enumerable).Namespace + "." + typeof(Enumerable).Name;
            if (enumerableSymbol != containingTypeOfEnumerable)
                return false;

            if (enumerableMethodSymbol.Name == "Range")
                return true;

            if (enumerableMethodSymbol.Name == "Repeat")
                return true;

            if (enumerableMethodSymbol.Name == "Empty")
                return true;

            return false;
        }

        private bool ImplementEnumerableInterface(InvocationExpressionSyntax invocationNode)
        {
            var symbol = _semanticModel.GetSymbolInfo(invocationNode.Expression).Symbol as IMethodSymbol;
            if (symbol == null)
                return false;

            var methodSymbol = symbol.OriginalDefinition;
            // Void methods have no return type to inspect.
            if (methodSymbol.ReturnsVoid)
                return false;

            if(methodSymbol.ReturnType.IsGenericIEnumerable())
                return true;

            return methodSymbol.ReturnType.AllInterfaces.Any(i => i.IsGenericIEnumerable());
        }

        /// <summary>
        /// With a resolved symbol, a constructor passes if its type implements IEnumerable&lt;&gt;,
        /// and any other method is judged by its return type. Next come symbols that GetTypeSymbol
        /// gives a type for, and then property getters. With no symbol, the node's type from
        /// GetTypeInfo is checked instead.
        /// </summary>
        private bool IsGenericEnumerable(SyntaxNode syntaxNode)
        {
            var symbol = _semanticModel.GetSymbolInfo(syntaxNode).Symbol;

            if (symbol != null)
            {
                var invokedMethod = symbol as IMethodSymbol;
                if (invokedMethod != null)
                {
                    var methodSymbol = invokedMethod.OriginalDefinition;

                    if(methodSymbol.MethodKind == MethodKind.Constructor)
                        return methodSymbol.ContainingType.ImplementsInterface(typeof (IEnumerable<>));

                    if (methodSymbol.MethodKind != MethodKind.Constructor && methodSymbol.ReturnsVoid)
                        return false;

                    var returnType = methodSymbol.ReturnType;

                    if (returnType.IsGenericIEnumerable())
                        return true;

                    return returnType.AllInterfaces.Any(i => i.IsGenericIEnumerable());
                }

                var typeSymbol = symbol.GetTypeSymbol();

                if (typeSymbol != null)
                {
                    if (typeSymbol.IsGenericIEnumerable())
                        return true;

                    return typeSymbol.AllInterfaces.Any(i => i.IsGenericIEnumerable());
                }

                // Reached only when GetTypeSymbol gave null for the symbol.
                if (symbol.Kind == SymbolKind.Property)
                {
                    var propertySymbol = symbol as IPropertySymbol;
                    if (propertySymbol != null)
                    {
                        if (propertySymbol.GetMethod != null)
                        {
                            var methodSymbol = propertySymbol.GetMethod.ReturnType;

                            if (methodSymbol.IsGenericIEnumerable())
                                return true;

                            if (methodSymbol.AllInterfaces.Any(i => i.IsGenericIEnumerable()))
                                return true;
                        }
                    }
                }

                return false;
            }

            // With no resolved symbol, the check falls back to the expression's type and returns
            // false when even that is unknown.
            var syntaxNodeTypeInfo = _semanticModel.GetTypeInfo(syntaxNode);
            var type = syntaxNodeTypeInfo.Type;
            if (type == null)
                return false;

            if (type.IsGenericIEnumerable())
                return true;

            return type.AllInterfaces.Any(i => i.IsGenericIEnumerable());
        }
    }
}
