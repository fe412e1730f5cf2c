/*
 * Decides whether a statement can be visualized by 'Simplify'. Every expression under the
 * statement is first resolved once against the semantic model into a ResolvedSyntaxNode holding
 * its symbol and type. The checkers then run in order, and the first one that rejects the
 * statement supplies the failure reason. Some checkers inspect only the resolved types or symbols,
 * while others walk the syntax tree directly. SimplifyStatementChecker fixes the set and order of
 * the eight checkers used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Shared.Extensions;

namespace DebuggerShared.Helpers.Simplify
{
    public sealed class SimplifyStatementChecker : CompositeStatementChecker
    {
        /// <summary>
        /// Order matters: when several checkers would reject a statement, the reason reported comes
        /// from the earliest one in this array.
        /// </summary>
        public SimplifyStatementChecker(SemanticModel semanticModel) : base(semanticModel, new ISimplifyStatementChecker[]
        {
            new AwaitChecker(),
            new ComTypeChecker(),
            new DllImportChecker(),
            new DynamicChecker(),
            new MultipleRefOrOutParamUsageChecker(),
            new NestedAssignmentChecker(),
            new QueryableChecker(),
            new NullableChecker(),
        })
        {
        }
    }

    public abstract class CompositeStatementChecker
    {
        private readonly SemanticModel _semanticModel;
        private readonly List<ISimplifyStatementChecker> _checkers;

        protected CompositeStatementChecker(SemanticModel semanticModel, params ISimplifyStatementChecker[] checkers)
        {
            _semanticModel = semanticModel;
            _checkers = checkers.ToList();
        }

        /// <summary>
        /// FirstOrDefault stops at the first rejecting checker, so later checkers are not run; on
        /// success failureReason is null.
        /// </summary>
        public bool IsSupported(SyntaxNode statementToVisualize, out string failureReason)
        {
            var resolvedSubExpressions = ResolveSubExpressions(_semanticModel, statementToVisualize);
            var failingChecker = _checkers.FirstOrDefault(c => !c.IsSupported(statementToVisualize, resolvedSubExpressions));
            failureReason = failingChecker?.FailureReason;
            return failingChecker == null;
        }

        /// <summary>
        /// The ToList call materializes the list so each checker can enumerate it without repeating
        /// the semantic-model queries. Symbol or Type may be null for expressions that have none.
        /// </summary>
        internal static IEnumerable<ResolvedSyntaxNode> ResolveSubExpressions(SemanticModel semanticModel, SyntaxNode statementToVisualize)
        {
            return statementToVisualize
                .DescendantNodesAndSelf()
                .OfType<ExpressionSyntax>()
                .Select(e => new ResolvedSyntaxNode(e, semanticModel.GetSymbolInfo(e).Symbol, semanticModel.GetTypeInfo(e).Type))
                .ToList();
        }
    }

    public class ResolvedSyntaxNode
    {
        public ResolvedSyntaxNode(SyntaxNode node, ISymbol symbol, ITypeSymbol type)
        {
            Node = node;
            Symbol = symbol;
            Type = type;
        }

        public SyntaxNode Node { get; private set; }
        public ISymbol Symbol { get; private set; }
        public ITypeSymbol Type { get; private set; }
    }

	class QueryableChecker : ISimplifyStatementChecker
    {
        public string FailureReason => "'Simplify' does not support Expression Tree syntax.";
        
        /// <summary>
        /// Rejects the statement when any expression's type implements IQueryable or
        /// IQueryable&lt;&gt;.
        /// </summary>
        public bool IsSupported(SyntaxNode statement, IEnumerable<ResolvedSyntaxNode> resolvedSubNodes)
        {
            return !resolvedSubNodes.Select(r => r.Type).Any(IsIQueryable);
        }

        private static bool IsIQueryable(ITypeSymbol type) => type.ImplementsInterface(typeof(IQueryable)) || type.ImplementsInterface(typeof(IQueryable<>));
    }

    class NestedAssignmentChecker : ISimplifyStatementChecker
    {
        public string FailureReason => "Nested assignments are currently not supported.";

        public bool IsSupported(SyntaxNode statement, IEnumerable<ResolvedSyntaxNode> resolvedSubNodes)
        {
            // The statement itself and each object creation inside it are checked separately by
            // CheckNode.
            return statement.DescendantNodes().OfType<ObjectCreationExpressionSyntax>().Append(statement).All(CheckNode);
        }

        private static bool CheckNode(SyntaxNode statement)
        {
            // The traversal does not descend below object creation expressions, so assignments
            // inside initializers do not add to the enclosing node's count.
            var count = statement.DescendantNodesAndSelf(n => !(n is ObjectCreationExpressionSyntax))
                .Where(n => n.IsKindOf(RoslynConsts.Assignments)).Count();
            // A variable declarator allows no assignment at all, while other nodes allow at most
            // one, so "a = b = 1" with two assignments fails.
            if (statement.IsKind(SyntaxKind.VariableDeclarator) && count != 0) return false;
            return count <= 1;
        }
    }

    class MultipleRefOrOutParamUsageChecker : ISimplifyStatementChecker
    {
        public string FailureReason => "'Simplify' does not support statements wherein the same ref parameter is used multiple times.";

        /// <summary>
        /// Every node's text, except generic names, is grouped in a lookup. A ref argument fails
        /// when its expression's text occurs more than once in the statement. For "Swap(ref x, ref
        /// x)" the text "x" appears twice, and for "F(ref x) + x" it does too, so both are
        /// rejected.
        /// </summary>
        public bool IsSupported(SyntaxNode statement, IEnumerable<ResolvedSyntaxNode> resolvedSubNodes)
        {
            var candidates = statement.DescendantNodesAndSelf().Where(n => !n.IsKind(SyntaxKind.GenericName)).ToLookup(i => i.ToString(), i => i);
            return
                !statement
                    .DescendantNodesAndSelf()
                    .OfType<ArgumentSyntax>()
                    .Where(IsRefParameter)
                    .Select(a => a.Expression)
                    .Any(r => candidates[r.ToString()].Count() > 1);
        }

        /// <summary>
        /// Tests only the ref keyword, so out arguments never reach the count.
        /// </summary>
        private static bool IsRefParameter(ArgumentSyntax p) => p.RefOrOutKeyword.IsKind(SyntaxKind.RefKeyword);
    }

    class NullableChecker : ISimplifyStatementChecker
    {
        public string FailureReason => "`Simplify' does not currently support nullable types.";

        public bool IsSupported(SyntaxNode statement, IEnumerable<ResolvedSyntaxNode> resolvedSubNodes)
        {
            // Rejects the statement when any expression has a type the IsNullableType extension
            // reports as nullable.
            return !resolvedSubNodes.Select(r => r.Type).Any(t => t.IsNullableType());
        }
    }

    class DynamicChecker : ISimplifyStatementChecker
    {
        public string FailureReason => "Simplify' does not support 'dynamic' objects.";

        public bool IsSupported(SyntaxNode statement, IEnumerable<ResolvedSyntaxNode> resolvedSubNodes)
        {
            // Any expression typed as dynamic rejects the statement.
            return !resolvedSubNodes.Any(r => r.Type is IDynamicTypeSymbol);
        }
    }

    class DllImportChecker : ISimplifyStatementChecker
    {
        public string FailureReason => "'Simplify' does not support methods marked with the DllImport attribute.";

        public bool IsSupported(SyntaxNode statement, IEnumerable<ResolvedSyntaxNode> resolvedSubNodes)
        {
            // Only symbols that resolve to methods are tested; any P/Invoke method among them
            // rejects the statement.
            return
                !resolvedSubNodes.Select(r => r.Symbol)
                    .OfType<IMethodSymbol>()
                    .Any(m => m.IsPInvoke());
        }
    }

    class ComTypeChecker : ISimplifyStatementChecker
    {
        public string FailureReason => "'Simplify' does not support COM objects.";

        public bool IsSupported(SyntaxNode statement, IEnumerable<ResolvedSyntaxNode> resolvedSubNodes)
        {
            // Rejects the statement when any expression's type is reported as a COM type.
            return !resolvedSubNodes.Select(r => r.Type).Any(t => t.IsComType());
        }
    }

    class AwaitChecker : ISimplifyStatementChecker
    {
        public string FailureReason => "'Simplify' does not support the 'await' keyword.";

        public bool IsSupported(SyntaxNode statement, IEnumerable<ResolvedSyntaxNode> resolvedSubNodes)
        {
            // Tokens are scanned as well as nodes, so an await keyword anywhere in the statement,
            // including inside a lambda, rejects it.
            return !statement.DescendantNodesAndTokensAndSelf().Any(n => n.IsKind(SyntaxKind.AwaitKeyword));
        }
    }
}
