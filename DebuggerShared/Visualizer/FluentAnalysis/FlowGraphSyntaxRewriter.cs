/*
 * Replaces one chosen invocation inside a syntax tree and leaves all other invocations to the base
 * rewriter. The source of the LINQ chain becomes the innermost WrapSource call. Each operator then
 * wraps the expression built so far, either through a matching Wrap method found by reflection or
 * through a fallback wrapper chosen by the operator's return type. The source and the operator
 * nodes are also recorded in order, so an operation index can be mapped back to its syntax node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALTEZA;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// Rewrites a chain of LINQ to Objects calls (source.Op1(...).Op2(...)) into the probe's graph-building form:
    /// GALTEZA.EnumerableWrapperExtensions.BuildGraph(() => GALTEZA.EnumerableWrapperExtensions.WrapOp1(GALTEZA.EnumerableWrapperExtensions.WrapSource(source, meta0), ..., meta1)...),
    /// where metaN is new GALTEZA.OperatorLambdaMetaData(N, "OpN"). An operator the probe has no Wrap form of runs whole
    /// inside SelectWithOperatorResult (or WrapCustomOperatorThatReturnOneItem when it returns a single value, WrapCustomOperatorWithAction when it returns nothing).
    /// <see cref="ExtensionsByIndex"/> lists the source and the operator calls of the chain by operation index.
    /// </summary>
    public class FlowGraphSyntaxRewriter : CSharpSyntaxRewriter
    {
        const string ProbeExtensions = "GALTEZA.EnumerableWrapperExtensions";
        const string SourceOperatorName = "Source";

        /// <summary>
        /// Collects the public method names of the probe type by reflection. A name of the form
        /// Wrap plus the operator name decides whether an operator has a dedicated wrapper.
        /// </summary>
        static readonly HashSet<string> ProbeOperators = new HashSet<string>(typeof(EnumerableWrapperExtensions).GetMethods().Select(m => m.Name));

        readonly InvocationExpressionSyntax _invocation;
        readonly SemanticModel _semanticModel;
        readonly List<SyntaxNode> _extensionsByIndex = new List<SyntaxNode>();

        public FlowGraphSyntaxRewriter(InvocationExpressionSyntax invocation, SemanticModel semanticModel)
        {
            _invocation = invocation;
            _semanticModel = semanticModel;
        }

        public InvocationExpressionSyntax BuildGraphNode { get; private set; }

        public IEnumerable<SyntaxNode> ExtensionsByIndex => _extensionsByIndex;

        /// <summary>
        /// Returns -1 for a node that is not part of the last rewritten chain.
        /// </summary>
        public int GetOperationIndex(SyntaxNode extensionSyntax) => _extensionsByIndex.IndexOf(extensionSyntax);

        public override SyntaxNode VisitInvocationExpression(InvocationExpressionSyntax node)
        {
            // Only the exact node given to the constructor is rewritten. The replacement is
            // returned whole, so nested invocations inside it are not visited.
            if (node != _invocation)
            {
                return base.VisitInvocationExpression(node);
            }

            var operators = node.GetEnumerableOperatorChain(_semanticModel, out var source);

            // The list is cleared so that indexes restart at each rewrite. The source always takes
            // index 0, matching its metadata.
            _extensionsByIndex.Clear();
            _extensionsByIndex.Add(source);

            ExpressionSyntax chain = SyntaxFactory.InvocationExpression(
                SyntaxFactory.ParseExpression(ProbeExtensions + ".WrapSource"),
                SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList(new[] { SyntaxFactory.Argument(source.WithoutTrivia()), MetaData(0, SourceOperatorName) })));

            // Each operator becomes the outer call around the previous chain, so the first
            // operator returned wraps the source directly. Its index is its position in
            // _extensionsByIndex. For example, Where gets 1 and Select gets 2.
            foreach (var invocation in operators)
            {
                _extensionsByIndex.Add(invocation);
                chain = WrapOperator(chain, invocation, _extensionsByIndex.Count - 1);
            }

            // BuildGraph receives the chain as a parameterless lambda.
            BuildGraphNode = SyntaxFactory.InvocationExpression(
                SyntaxFactory.ParseExpression(ProbeExtensions + ".BuildGraph"),
                SyntaxFactory.ArgumentList(SyntaxFactory.SingletonSeparatedList(SyntaxFactory.Argument(SyntaxFactory.ParenthesizedLambdaExpression(chain)))));

            return BuildGraphNode;
        }

        ExpressionSyntax WrapOperator(ExpressionSyntax chain, InvocationExpressionSyntax invocation, int operationIndex)
        {
            // The cast assumes each operator is called with member-access syntax, as in
            // source.Op(...).
            var name = ((MemberAccessExpressionSyntax)invocation.Expression).Name;
            var operatorName = name.Identifier.ValueText;
            var metaData = MetaData(operationIndex, operatorName);

            // Generic type arguments are carried over. For example, Cast<int> becomes
            // WrapCast<int>. The original arguments are kept without trivia, and the metadata is
            // appended as the last argument.
            if (ProbeOperators.Contains("Wrap" + operatorName))
            {
                var wrapName = name is GenericNameSyntax generic
                    ? (SimpleNameSyntax)SyntaxFactory.GenericName(SyntaxFactory.Identifier("Wrap" + operatorName), generic.TypeArgumentList)
                    : SyntaxFactory.IdentifierName("Wrap" + operatorName);
                return Invoke(chain, wrapName, invocation.ArgumentList.Arguments.Select(a => a.WithoutTrivia()).Concat(new[] { metaData }));
            }

            // The whole operator runs on the items as they are; its results become the nodes of the operation.
            var items = SyntaxFactory.Identifier("__SolvaVexItems");
            var operatorCall = SyntaxFactory.InvocationExpression(
                SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName(items), name.WithoutTrivia()),
                invocation.ArgumentList.WithoutTrivia());
            // An unresolved symbol counts as a sequence. A string is treated as one value even
            // though it is enumerable. Any other type implementing IEnumerable is a sequence, so
            // ToList goes through SelectWithOperatorResult. Count returns int and becomes
            // WrapCustomOperatorThatReturnOneItem, and a void return uses
            // WrapCustomOperatorWithAction.
            var returnType = (_semanticModel.GetSymbolInfo(invocation).Symbol as IMethodSymbol)?.ReturnType;
            var returnsSequence = returnType == null || returnType.SpecialType != SpecialType.System_String && returnType.AllInterfaces.Any(i => i.ToDisplayString() == "System.Collections.IEnumerable");
            var wrapper = returnsSequence ? "SelectWithOperatorResult" : returnType.SpecialType == SpecialType.System_Void ? "WrapCustomOperatorWithAction" : "WrapCustomOperatorThatReturnOneItem";

            return Invoke(chain, SyntaxFactory.IdentifierName(wrapper), new[] { SyntaxFactory.Argument(SyntaxFactory.SimpleLambdaExpression(SyntaxFactory.Parameter(items), operatorCall)), metaData });
        }

        /// <summary>
        /// The operator name is written into the string literal as it stands, which works because
        /// it is an identifier.
        /// </summary>
        static ArgumentSyntax MetaData(int operationIndex, string operatorName) =>
            SyntaxFactory.Argument(SyntaxFactory.ParseExpression($"new GALTEZA.OperatorLambdaMetaData({operationIndex}, \"{operatorName}\")"));

        /// <summary>
        /// GALTEZA.EnumerableWrapperExtensions.Method(target, arguments): called as a static method, since the code that is
        /// evaluated imports no probe namespace.
        /// </summary>
        static ExpressionSyntax Invoke(ExpressionSyntax target, SimpleNameSyntax method, IEnumerable<ArgumentSyntax> arguments) =>
            SyntaxFactory.InvocationExpression(
                SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.ParseExpression(ProbeExtensions), method),
                SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList(new[] { SyntaxFactory.Argument(target) }.Concat(arguments))));
    }
}
