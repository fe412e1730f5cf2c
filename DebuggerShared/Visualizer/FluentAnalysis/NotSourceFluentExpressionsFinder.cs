/*
 * Walks a syntax tree, keeps the invocation expressions that at least one of two method finders
 * accepts as fluent collection operators, and returns only the outermost ones. The first finder
 * accepts extension calls declared in known LINQ-style classes whose receiver is a sequence type.
 * The second accepts extension calls from any class whose receiver parameter passes the generic
 * IEnumerable test. Results are filtered by source-span containment, so a chain like
 * a.Where(...).Select(...) is reported once, as its outer call.
 */
using DebuggerShared.Roslyn;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    public class NotSourceFluentExpressionsFinder
    {
        /// <summary>
        /// An invocation is accepted when any finder accepts it; Any stops at the first finder that
        /// returns true.
        /// </summary>
        private readonly List<INotSourceFluentMethodFinder> _fluentExtensionMethodsFindersCollection =
            new List<INotSourceFluentMethodFinder>();

        public NotSourceFluentExpressionsFinder()
        {
            _fluentExtensionMethodsFindersCollection.Add(new LinqEnumerableExtensionMethodFinder());
            _fluentExtensionMethodsFindersCollection.Add(
                new GenericExtensionMethodThatGetCollectionAndReturnCollectionFinder());
        }

        public IEnumerable<InvocationExpressionSyntax> FindTopMostFluentInvocations([NotNull] SyntaxNode node,
            [NotNull] SemanticModel semanticModel)
        {
            var invocationList = new List<InvocationExpressionSyntax>();
            // A node located in metadata has no source to scan, so an empty sequence is returned.
            if (node.GetLocation().IsInMetadata)
            {
                return invocationList;
            }

            AddFluentExpressionInvocations(node, semanticModel, invocationList);

            // Where is lazy, so the top-most check runs again each time the result is enumerated.
            // For a.Where(f).Select(g) both calls are found, and the span of the Select call
            // contains that of the Where call, so only the Select call is kept.
            return invocationList.Where(i => NodeIsTopMost(invocationList, i));
        }

        private void AddFluentExpressionInvocations(SyntaxNode syntaxNode, SemanticModel semanticModel, List<InvocationExpressionSyntax> foundedInvocations)
        {
            // Includes the node itself and every nested invocation, including calls inside lambda
            // arguments; those are later dropped by the containment filter when an enclosing call
            // was also found.
            foreach (var invocation in syntaxNode.DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>())
            {
                if (_fluentExtensionMethodsFindersCollection.Any(
                    f => f.IsSupportedInvocation(invocation, semanticModel)))
                {
                    foundedInvocations.Add(invocation);
                }
            }
        }

        private bool NodeIsTopMost(IEnumerable<SyntaxNode> nodes, SyntaxNode node)
        {
            // Compares each candidate against every other one, which is quadratic in the number of
            // found invocations; the node itself is excluded by reference so that it is not
            // counted as containing itself.
            return !(nodes.Where(n => n != node).ToList().Any(o => o.GetLocation().SourceSpan.Contains(node.GetLocation().SourceSpan)));
        }
    }

    /// <summary>
    /// Accepts extension calls declared in Enumerable, Queryable, ImmutableArrayExtensions or
    /// EnumerableRowCollectionExtensions whose receiver parameter is one of the sequence shapes
    /// listed below.
    /// </summary>
    internal class LinqEnumerableExtensionMethodFinder : INotSourceFluentMethodFinder
    {
        private const string LinqToObjectsClass = "System.Linq.Enumerable";
        private const string ImmutableExtensionClass = "System.Linq.ImmutableArrayExtensions";
        private const string LinqToData = "System.Data.EnumerableRowCollectionExtensions";
        private const string LinqToQueryClass = "System.Linq.Queryable";

        public bool IsSupportedInvocation(InvocationExpressionSyntax invocationExpression, SemanticModel semanticModel)
        {
            IMethodSymbol symbol = semanticModel.GetSymbolInfo(invocationExpression.Expression).Symbol as IMethodSymbol;
            // ReducedExtension means the method was called with instance syntax, such as
            // xs.Where(f), so a static call like Enumerable.Where(xs, f) is rejected.
            if (symbol == null || !symbol.IsExtensionMethod || symbol.MethodKind != MethodKind.ReducedExtension)
            {
                return false;
            }

            var typeSymbol = symbol.OriginalDefinition;
            if (!IsLinqOperatorNamespaceSupported(symbol))
            {
                return false;
            }

            if (!IsLinqOperatorNamespaceSupported(symbol) && !typeSymbol.IsGenericMethod)
            {
                return false;
            }

            // ReducedFrom is the static form of the method, whose first parameter is the this
            // receiver.
            var methodSymbolOriginalDefinition = typeSymbol.ReducedFrom;
            if (methodSymbolOriginalDefinition == null)
            {
                return false;
            }

            var parameterSymbol = methodSymbolOriginalDefinition.Parameters.FirstOrDefault();
            if (parameterSymbol == null)
            {
                return false;
            }

            // The receiver is tested as IEnumerable<T> first, then with ImplementsInterface
            // against the non-generic IQueryable.
            if (parameterSymbol.Type.IsGenericIEnumerable())
            {
                return true;
            }
            if (parameterSymbol.Type.ImplementsInterface(typeof(IQueryable)))
            {
                return true;
            }

            // OfType and Cast extend the non-generic IEnumerable, so they are accepted by method
            // name.
            if (symbol.Name == "OfType")
            {
                return true;
            }
            if (symbol.Name == "Cast")
            {
                return true;
            }
            // These checks compare only the simple type name, ignoring namespace and type
            // arguments.
            if (parameterSymbol.Type.Name == "IOrderedEnumerable")
            {
                return true;
            }
            if (parameterSymbol.Type.Name == "EnumerableRowCollection")
            {
                return true;
            }
            if (parameterSymbol.Type.Name == "ImmutableArray")
            {
                return true;
            }
            return false;
        }


        private static bool IsLinqOperatorNamespaceSupported(IMethodSymbol expressionSymbol)
        {
            // Repeats the reduced-extension check so that the helper also rejects null or
            // non-extension symbols on its own.
            if (expressionSymbol == null || !expressionSymbol.IsExtensionMethod || expressionSymbol.MethodKind != MethodKind.ReducedExtension)
            {
                return false;
            }

            var typeSymbol = expressionSymbol.OriginalDefinition;
            // The declaring class is matched by the exact fully qualified display name of the
            // original, unconstructed method.
            if (typeSymbol.ContainingSymbol.ToDisplayString() == LinqToObjectsClass)
            {
                return true;
            }

            if (typeSymbol.ContainingSymbol.ToDisplayString() == LinqToQueryClass)
            {
                return true;
            }

            if (typeSymbol.ContainingSymbol.ToDisplayString() == LinqToData)
            {
                return true;
            }
            if (typeSymbol.ContainingSymbol.ToDisplayString() == ImmutableExtensionClass)
            {
                return true;
            }
            return false;
        }
    }

    internal class GenericExtensionMethodThatGetCollectionAndReturnCollectionFinder : INotSourceFluentMethodFinder
    {
        /// <summary>
        /// Accepts a reduced extension call from any declaring class, including source code, as
        /// long as the receiver parameter passes the generic IEnumerable test.
        /// </summary>
        public bool IsSupportedInvocation(InvocationExpressionSyntax invocationExpression, SemanticModel semanticModel)
        {
            IMethodSymbol symbol = semanticModel.GetSymbolInfo(invocationExpression.Expression).Symbol as IMethodSymbol;
            if (symbol == null || !symbol.IsExtensionMethod || symbol.MethodKind != MethodKind.ReducedExtension)
            {
                return false;
            }

            var methodSymbolOriginalDefinition = symbol.OriginalDefinition.ReducedFrom;
            if (methodSymbolOriginalDefinition == null)
            {
                return false;
            }

            // Passing false tests the parameter type alone, so a receiver declared as List<T>,
            // which only implements IEnumerable<T>, is not matched here.
            if (!IsFirstMethodParameterIsGenericIEnumerable(methodSymbolOriginalDefinition, false))
            {
                return false;
            }
            return methodSymbolOriginalDefinition.ReturnType != null;
        }

        private static bool IsFirstMethodParameterIsGenericIEnumerable(IMethodSymbol methodSymbolReducedFrom,
            bool canInherit)
        {
            var parameterSymbol = methodSymbolReducedFrom.Parameters.FirstOrDefault();
            if (parameterSymbol == null)
            {
                return false;
            }
            return canInherit
                ? IsTypeIsOrImplementGenericIEnumerable(parameterSymbol.Type)
                : IsTypeIsGenericEnumerable(parameterSymbol.Type);
        }

        /// <summary>
        /// Also accepts types that implement IEnumerable&lt;T&gt; through any interface in
        /// AllInterfaces, and IOrderedEnumerable or EnumerableRowCollection matched by simple name.
        /// </summary>
        private static bool IsTypeIsOrImplementGenericIEnumerable(ITypeSymbol typeSymbol)
        {
            if (typeSymbol.IsGenericIEnumerable())
            {
                return true;
            }
            if (typeSymbol.AllInterfaces.Any(i => i.IsGenericIEnumerable()))
            {
                return true;
            }
            if (typeSymbol.Name == "IOrderedEnumerable")
            {
                return true;
            }
            if (typeSymbol.Name == "EnumerableRowCollection")
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Applies the IsGenericIEnumerable test to the type itself, without looking at the
        /// interfaces it implements.
        /// </summary>
        public static bool IsTypeIsGenericEnumerable(ITypeSymbol typeSymbol)
        {
            return typeSymbol.IsGenericIEnumerable();
        }
    }
}
