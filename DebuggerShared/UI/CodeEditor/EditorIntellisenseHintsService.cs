/*
 * Computes code-completion symbols for an expression typed into the debugger's code editor, bound
 * against a semantic model at a given position. GetAvailableSymbols parses the typed text and
 * looks for a member access around the caret. If it finds one, it speculatively binds the
 * left-hand expression and lists members and reachable extension methods of the resulting type, or
 * the contents of a namespace. Otherwise it gathers the symbols in scope at the position, filtered
 * by data flow, static context and namespace nearness. Nothing is kept between calls; the result
 * is wrapped in CompletionData together with the parsed expression.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Shared.Extensions;
using Microsoft.VisualStudio.Debugger.Evaluation;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer;

namespace DebuggerShared.UI.CodeEditor
{
    /// <summary>
    /// Exported through MEF as the IEditorIntellisenseHintsService implementation; the class has no
    /// fields, so one instance can serve any number of lookups.
    /// </summary>
    [Export(typeof(IEditorIntellisenseHintsService))]
    public class EditorIntellisenseHintsService : IEditorIntellisenseHintsService
    {
        /// <summary>
        /// Returns member completions when the caret sits inside a member access, an empty list
        /// inside a literal, and the general in-scope symbol list in every other case, including a
        /// caret outside the parsed span.
        /// </summary>
        public CompletionData GetAvailableSymbols(IntellisenseSymbolsLookupParams lookupParameters)
        {
            var intellisenseSemanticModel = lookupParameters.SemanticModel;
            var semanticModel = lookupParameters.SemanticModel;
            var modelPosition = ParseDataBuilder.AugmentPositionOfClosedCurlyBrace(lookupParameters.PositionInModel, semanticModel.SyntaxTree);
            var intellisenseTargetString = lookupParameters.IntellisenseTargetString;
            var positionInString = lookupParameters.PositionInTargetString;

            // The typed text is parsed on its own, so positionInString and the spans of
            // expressionSyntax share the same offsets, counted from the start of the string rather
            // than from the model.
            var expressionSyntax = SyntaxFactory.ParseExpression(intellisenseTargetString);

            IEnumerable<ISymbol> symbols = null;
            // Span.End is exclusive, so a caret right after the last character, for example offset
            // 4 in "abcd", fails this test and gets the general symbol list.
            if (positionInString >= expressionSyntax.SpanStart && positionInString < expressionSyntax.Span.End)
            {
                // Only the direct child of the top-level expression that covers the caret is taken
                // here; deeper member accesses are searched for below.
                var nodeOrToken = expressionSyntax.ChildThatContainsPosition(positionInString);
                if (IsCSharpLiteral(nodeOrToken))
                {
                    // An empty list, not null, so the general fallback below is skipped and
                    // nothing is suggested inside a literal.
                    symbols = Enumerable.Empty<ISymbol>();
                }
                else
                {
                    MemberAccessExpressionSyntax memberAccessExpressionSyntax = null;
                    if (nodeOrToken.IsNode)
                    {
                        // DescendantNodes yields nodes outer before inner, so LastOrDefault picks
                        // the innermost member access whose full span covers the caret; in "a.b.c"
                        // with the caret on b (offset 2), the child a.b matches and its left side
                        // a is bound.
                        memberAccessExpressionSyntax = expressionSyntax.DescendantNodes(nodeOrToken.Span)
                            .OfType<MemberAccessExpressionSyntax>()
                            .LastOrDefault(mae => mae.FullSpan.Contains(positionInString));
                    }

                    if (memberAccessExpressionSyntax == null)
                    {
                        // Covers the case where the top-level expression is itself the member
                        // access; in "a.b.c" with the caret on c (offset 4), the child c holds no
                        // member access, so its parent yields the left side a.b.
                        memberAccessExpressionSyntax = nodeOrToken.Parent as MemberAccessExpressionSyntax;
                    }

                    if (memberAccessExpressionSyntax != null)
                    {
                        // Only the part left of the dot is bound; the name being typed after it is
                        // ignored.
                        symbols = GetSymbolsAvailableForExpression(memberAccessExpressionSyntax.Expression,
                            intellisenseSemanticModel, modelPosition);
                    }
                }
            }

            if (symbols == null)
            {
                // Reached when the caret is outside the span or no member access encloses it.
                symbols = GetGenerallyAvailableSymbols(intellisenseSemanticModel, modelPosition);
            }

            return new CompletionData(intellisenseTargetString, positionInString, expressionSyntax, symbols);
        }

        /// <summary>
        /// Compares token kinds only, so a child that is a node, such as a literal expression,
        /// never matches here.
        /// </summary>
        private static bool IsCSharpLiteral(SyntaxNodeOrToken nodeOrToken)
        {
            var kind = nodeOrToken.Kind();
            return kind == SyntaxKind.StringLiteralToken
                || kind == SyntaxKind.CharacterLiteralToken
                || kind == SyntaxKind.NumericLiteralToken;
        }

        private static IEnumerable<ISymbol> GetSymbolsAvailableForExpression(ExpressionSyntax expression,
            SemanticModel semanticModel,
            int modelPosition)
        {
            // A parenthesized cast like "((Foo)x)" or a literal like 5 has no symbol to bind, only
            // a type, so its type info is bound instead and its instance members are listed.
            if ((expression as ParenthesizedExpressionSyntax).MapFromValue(pes => pes.Expression.Kind() == SyntaxKind.CastExpression).ValueOrDefault() ||
                IsCSharpLiteralExpression(expression))
            {
                var typeInfo = semanticModel.GetSpeculativeTypeInfo(modelPosition, expression, SpeculativeBindingOption.BindAsExpression);
                if (typeInfo.Type != null)
                {
                    return GetTypeSymbolInstanceSymbols(semanticModel, modelPosition, typeInfo.Type);
                }
                return Enumerable.Empty<ISymbol>();
            }

            // Case order matters: constructors must be tested before other methods, since both are
            // IMethodSymbol. "new Foo()" lists members of Foo, a call lists members of its return
            // type, a variable lists members of its declared type, a type lists its static members
            // and nested types, and a namespace lists its types and child namespaces. A null or
            // unmatched symbol yields an empty list.
            var speculativeSymbolInfo = semanticModel.GetSpeculativeSymbolInfo(modelPosition, expression, SpeculativeBindingOption.BindAsExpression);
            return (speculativeSymbolInfo.Symbol.Match().For<IEnumerable<ISymbol>>()
                .Case<IMethodSymbol>(Roslyn.Symbol.Is<IMethodSymbol>(ms => ms.IsConstructor())).Then(ms => GetTypeSymbolInstanceSymbols(semanticModel, modelPosition, ms.ContainingType))
                .Case<IMethodSymbol>(Roslyn.Symbol.Is<IMethodSymbol>()).Then(ms => GetTypeSymbolInstanceSymbols(semanticModel, modelPosition, ms.ReturnType))
                .Case<ISymbol>(Roslyn.Symbol.Is<IPropertySymbol>().Or<IFieldSymbol>().Or<IEventSymbol>().Or<ILocalSymbol>().Or<IParameterSymbol>())
                    .Then(symbol => GetTypeSymbolInstanceSymbols(semanticModel, modelPosition, GetVariableType(symbol)))
                .Case<INamedTypeSymbol>(Roslyn.Symbol.Is<INamedTypeSymbol>())
                    .Then(nts => GetTypeMembers(nts, true))
                .Case<INamespaceSymbol>(Roslyn.Symbol.Is<INamespaceSymbol>()).Then(ns => ns.GetTypeMembers().Cast<ISymbol>().Concat(ns.GetNamespaceMembers())))
                .ValueOrDefault(Enumerable.Empty<ISymbol>());
        }

        /// <summary>
        /// Checks expression node kinds, the counterpart of the token-kind check in
        /// IsCSharpLiteral.
        /// </summary>
        private static bool IsCSharpLiteralExpression(ExpressionSyntax expression)
        {
            var kind = expression.Kind();
            return kind == SyntaxKind.NumericLiteralExpression
                || kind == SyntaxKind.StringLiteralExpression
                || kind == SyntaxKind.CharacterLiteralExpression;
        }

        /// <summary>
        /// Takes the first non-null declared type among the five variable-like symbol kinds; any
        /// other kind gives null.
        /// </summary>
        private static ITypeSymbol GetVariableType(ISymbol symbol)
        {
            return (symbol as IPropertySymbol)?.Type
                ?? (symbol as IFieldSymbol)?.Type
                ?? (symbol as IEventSymbol)?.Type
                ?? (symbol as ILocalSymbol)?.Type
                ?? (symbol as IParameterSymbol)?.Type;
        }

        /// <summary>
        /// Type parameters are resolved through their constraints, while other types use their own
        /// members plus extensions.
        /// </summary>
        private static IEnumerable<ISymbol> GetTypeSymbolInstanceSymbols(SemanticModel semanticModel, int modelPosition, ITypeSymbol type)
        {
            IEnumerable<ISymbol> symbols;
            if (type.TypeKind == TypeKind.TypeParameter)
            {
                symbols = FindSymbolsForTypeParameterConstraints(type, semanticModel, modelPosition);
            }
            else
            {
                symbols = GetSymbolsAvailableForTypeInstances(type, semanticModel, modelPosition);
            }

            if (type.IsStringOrPrimitiveOrEnum())
            {
                // For strings, primitives and enums, only public members and extension methods are
                // kept; ToList fixes the filtered result once.
                symbols = symbols.Where(symbol => symbol.IsExtensionMethod() || symbol.DeclaredAccessibility == Accessibility.Public)
                    .ToList();
            }

            return symbols;
        }

        private static IEnumerable<ISymbol> FindSymbolsForTypeParameterConstraints(ITypeSymbol type, SemanticModel semanticModel, int modelPosition)
        {
            // Perhaps this is a type discovered via generic type parameter constraints, try to find it
            var typeParameterSymbol = semanticModel.GetEnclosingSymbol(modelPosition).GetAvailableTypeParameters().FirstOrDefault(tp => Equals(tp, type));
            if (typeParameterSymbol == null)
            {
                return Enumerable.Empty<ISymbol>();
            }

            // Members are gathered from the parameter itself and from each constraint type, and
            // Union drops a member reached through more than one path.
            var membersOfTypeParameter = GetTypeMembers(typeParameterSymbol, false).Union(typeParameterSymbol.ConstraintTypes.SelectMany(ct => GetTypeMembers(ct, false)));
            // An extension method reduced for the parameter and again for a constraint yields
            // distinct reduced symbols, so ExtensionMethodsComparer matches them by name,
            // parameter types and container instead.
            var extensionMethodsOfTypeParameter = GetTypeExtensions(typeParameterSymbol, semanticModel, modelPosition).Union(typeParameterSymbol.ConstraintTypes.SelectMany(ct => GetTypeExtensions(ct, semanticModel, modelPosition)), ExtensionMethodsComparer.Instance);
            return membersOfTypeParameter.Concat(extensionMethodsOfTypeParameter).ToList();
        }

        /// <summary>
        /// Instance members and reduced extensions are simply concatenated, with no duplicate
        /// removal.
        /// </summary>
        private static IEnumerable<ISymbol> GetSymbolsAvailableForTypeInstances(ITypeSymbol type, SemanticModel semanticModel, int modelPosition)
        {
            return GetTypeMembers(type, false).Concat(GetTypeExtensions(type, semanticModel, modelPosition));
        }

        /// <summary>
        /// With staticOrInstance true it keeps static members, const fields and nested types; with
        /// false it keeps only non-static, non-type members, so a const C, method M and nested N
        /// give {M} for false and {C, N} for true. Overrides are dropped and base types are walked
        /// recursively until BaseType is null.
        /// </summary>
        private static IEnumerable<ISymbol> GetTypeMembers(ITypeSymbol type, bool staticOrInstance) => type == null ? Enumerable.Empty<ISymbol>() : type.GetMembers().Where(symbol => symbol.CanBeReferencedByName).Where((symbol) =>
        {
            if (!(symbol is INamedTypeSymbol) && symbol.IsStatic == staticOrInstance || (symbol as IFieldSymbol).MapFromValue(fs => fs.IsConst && staticOrInstance).ValueOrDefault()
                || symbol is INamedTypeSymbol && staticOrInstance)
            {
                return true;
            }
            return false;
        }).Where(member => !member.IsOverride).Union(GetTypeMembers(type.BaseType, staticOrInstance));

        /// <summary>
        /// Scans the static types returned by the lookup at the position for extension methods that
        /// may apply to the type, and reduces each one to that receiver; ReduceExtensionMethod
        /// returns null when the receiver does not fit, so those are removed.
        /// </summary>
        private static IEnumerable<IMethodSymbol> GetTypeExtensions(ITypeSymbol type, SemanticModel semanticModel, int modelPosition)
        {
            return semanticModel.LookupNamespacesAndTypes(modelPosition).OfType<ITypeSymbol>().Where(ts => ts.IsStatic)
                .SelectMany(ts => ts.GetMembers()).OfType<IMethodSymbol>().Where(ms => ms.IsExtensionMethod)
                .Where(m => m.IsExtensionMethodCandidateFor(type)).Select(m => m.ReduceExtensionMethod(type))
                .Where(m => m != null);
        }

        private IEnumerable<ISymbol> GetGenerallyAvailableSymbols(SemanticModel semanticModel, int modelPosition)
        {
            // These are the symbols available in the current method body.
            var compilationSyntaxTree = semanticModel.SyntaxTree;
            // The innermost executable construct around the position scopes both the data-flow
            // analysis and the parameter list.
            var currentNode = compilationSyntaxTree.GetRoot().GetMostNestedExecutableContext(modelPosition);
            var dataFlow = semanticModel.GetDataFlowInCodeContextUpToPosition(currentNode, modelPosition);
            // Instance members stay usable in a static-looking context only when the analysis
            // shows "this" captured.
            var instanceCaptured = dataFlow.Captured.Any(s => s.Name == "this");

            var enclosingType = semanticModel.GetEnclosingSymbol(modelPosition).GetContainingTypeOrThis();
            var enclosingNamespace = enclosingType.ContainingNamespace;

            // Anonymous methods count as static contexts here, so their access to instance members
            // relies on the captured "this".
            var isInsideStaticContext = semanticModel.GetDeclaredSymbol(currentNode).ToOption().Map(s => s.IsStatic).ValueOrDefault() || currentNode.IsAnonymousMethod();
            var filterParameters = new FilterParameters
            {
                DataFlow = dataFlow,
                EnclosingNamespace = enclosingNamespace,
                IsThisInstanceAccessible = instanceCaptured,
                IsInsideStaticContext = isInsideStaticContext,
                ExecutableContextParameters = currentNode.GetExecutableContextParameters()
                                                .Select(ps => semanticModel.GetDeclaredSymbol(ps))
                                                .ToList()
            };

            // Explicit interface implementations of the enclosing type are appended to both lists
            // before filtering.
            var baseSymbols = semanticModel.LookupBaseMembers(modelPosition).Where(symbol => !symbol.IsOverride)
                            .Concat(GetExplicitlyImplementedSymbols(enclosingType))
                            .Where(symbol => FilterSymbols(symbol, filterParameters));

            var visibleSymbols = semanticModel.LookupSymbols(modelPosition).Where(symbol => !symbol.IsOverride)
                .Concat(GetExplicitlyImplementedSymbols(enclosingType))
                            .Where(symbol => FilterSymbols(symbol, filterParameters));
            // Union removes symbols found in both lists, such as those explicit implementations.
            return visibleSymbols.Union(baseSymbols);
        }

        private static IEnumerable<ISymbol> GetExplicitlyImplementedSymbols(ITypeSymbol symbol)
        {
            // Accessors are excluded so that only the explicitly implemented methods, properties
            // and events themselves remain; ToArray makes the list once per call.
            return symbol.GetMembers().Where(member => !member.IsPropertyAccessor() && !member.IsEventAccessor() && member.IsExplicitImplementation()).ToArray();
        }

        private bool FilterSymbols(ISymbol symbol, FilterParameters filterParameters)
        {
            // Symbol kinds without a case here, such as types, are always kept.
            return (symbol.Match().For<bool>()
                .Case<INamespaceSymbol>(Roslyn.Symbol.Is<INamespaceSymbol>()).Then(ns => IsNamespaceForIntellisense(ns, filterParameters.EnclosingNamespace))
                .Case<ILocalSymbol>(Roslyn.Symbol.Is<ILocalSymbol>()).Then(ls => IsLocalAccessibleByExecutableCodeAtPosition(ls, filterParameters))
                .Case<IParameterSymbol>(Roslyn.Symbol.Is<IParameterSymbol>()).Then(ps => IsParameterAccessibleByExecutableCodeAtPosition(ps, filterParameters))
                .Case<IFieldSymbol>(Roslyn.Symbol.Is<IFieldSymbol>()).Then(fs => FilterStaticSymbols(fs, filterParameters))
                .Case<IMethodSymbol>(Roslyn.Symbol.Is<IMethodSymbol>()).Then((IMethodSymbol ms) => FilterStaticSymbols(ms, filterParameters))
                .Case<IEventSymbol>(Roslyn.Symbol.Is<IEventSymbol>()).Then((IEventSymbol es) => FilterStaticSymbols(es, filterParameters))
                .Case<IPropertySymbol>(Roslyn.Symbol.Is<IPropertySymbol>()).Then((IPropertySymbol ps) => FilterStaticSymbols(ps, filterParameters)))
                .ValueOrDefault(true);
        }

        private static bool IsNamespaceForIntellisense(INamespaceSymbol ns, INamespaceSymbol atNamespace)
        {
            // The global namespace itself is hidden; any top-level namespace is kept, as is one
            // that contains or is contained by the current namespace, or is its sibling.
            return !ns.IsGlobalNamespace &&
                   (ns.ContainingNamespace.IsGlobalNamespace || ns.IsDescendantOrSame(atNamespace) || atNamespace.IsDescendantOrSame(ns) || atNamespace.IsSiblingOf(ns));
        }

        private static bool IsLocalAccessibleByExecutableCodeAtPosition(ILocalSymbol localSymbol, FilterParameters filterParameters)
        {
            // A local is offered only if declared in the analysed region or flowing into it, so
            // locals declared after the position are left out.
            return filterParameters.DataFlow.VariablesDeclared.Contains(localSymbol) || filterParameters.DataFlow.DataFlowsIn.Contains(localSymbol);
        }

        private static bool IsParameterAccessibleByExecutableCodeAtPosition(IParameterSymbol parameterSymbol, FilterParameters filterParameters)
        {
            // Parameters of the executable context itself are accepted even if the data-flow
            // result does not list them.
            return filterParameters.DataFlow.DataFlowsIn.Contains(parameterSymbol) ||
                   filterParameters.ExecutableContextParameters.Contains(parameterSymbol);
        }

        static bool FilterStaticSymbols(ISymbol symbol, FilterParameters filterParameters)
        {
            // Instance members are hidden only inside a static context that has not captured
            // "this"; a lambda in an instance method that uses "this" still sees them.
            return !filterParameters.IsInsideStaticContext || symbol.IsStatic || filterParameters.IsThisInstanceAccessible;
        }

        /// <summary>
        /// Treats reduced extension methods as equal by name, containing namespace and type, and
        /// parameter types, ignoring the receiver they were reduced for.
        /// </summary>
        private class ExtensionMethodsComparer : IEqualityComparer<IMethodSymbol>
        {
            public static readonly ExtensionMethodsComparer Instance = new ExtensionMethodsComparer();
            public bool Equals(IMethodSymbol x, IMethodSymbol y)
            {
                // Exactly one null is unequal; both null is equal.
                if (x == null && y != null || x != null && y == null)
                {
                    return false;
                }
                if (x == null)
                {
                    return true;
                }

                if (x.Name == y.Name)
                {
                    if (x.Parameters.Length == y.Parameters.Length &&
                        Equals(x.ContainingNamespace, y.ContainingNamespace) &&
                        Equals(x.ContainingType, y.ContainingType))
                    {
                        // Parameter counts are already known equal here, so Zip compares every
                        // pair of parameter types.
                        return x.Parameters.Select(p => p.Type).Zip(y.Parameters.Select(p => p.Type), Equals).All(isTrue => isTrue);
                    }
                }
                return false;
            }

            public int GetHashCode(IMethodSymbol obj)
            {
                if (obj == null)
                {
                    return 0;
                }

                // Hashes the same fields Equals compares, so methods that compare equal always
                // hash alike.
                return obj.Name.GetHashCode() ^ (obj.Parameters.Length * 397) ^ obj.ContainingNamespace.GetHashCode() * 397 ^ obj.ContainingType.GetHashCode() * 397;
            }
        }

        /// <summary>
        /// Built once per general lookup and handed to every FilterSymbols call.
        /// </summary>
        private class FilterParameters
        {
            public DataFlowAnalysis DataFlow { get; set; }
            public INamespaceSymbol EnclosingNamespace { get; set; }
            public bool IsThisInstanceAccessible { get; set; }
            public bool IsInsideStaticContext { get; set; }
            public IList<ISymbol> ExecutableContextParameters { get; set; }
        }
    }
}
