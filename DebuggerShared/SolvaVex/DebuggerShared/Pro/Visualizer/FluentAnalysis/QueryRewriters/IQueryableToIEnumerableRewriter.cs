using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.DebuggerShared.Pro.Visualizer.FluentAnalysis.QueryRewriters
{
    /// <summary>
    /// Turns a chain of IQueryable operators into LINQ to Objects: the source is handed to
    /// System.Linq.Enumerable.AsEnumerable, so every operator after it binds to Enumerable and runs in memory.
    /// The maps from the chain's calls and lambdas to the code they came from move to the rewritten nodes; a chain
    /// that had no map gets one that leads back to its own nodes.
    /// </summary>
    public class IQueryableToIEnumerableRewriter
    {
        readonly SemanticModel _semanticModel;

        public IQueryableToIEnumerableRewriter(SemanticModel semanticModel)
        {
            _semanticModel = semanticModel;
        }

        public Dictionary<SyntaxNode, NodeInfo> FluentToComprehensionMap { get; private set; }

        public Dictionary<SyntaxNode, NodeInfo> FluentLambdaToComprehensionNodeMap { get; private set; }

        public bool IsRewriteRequired(SyntaxNode node) =>
            node is InvocationExpressionSyntax invocation && GetChain(invocation, _semanticModel).Skip(1).Any(IsQueryableOperator);

        public SyntaxNode Rewrite(SyntaxNode node, Dictionary<SyntaxNode, NodeInfo> fluentToComprehensionMap, Dictionary<SyntaxNode, NodeInfo> fluentLambdaToComprehensionNodeMap)
        {
            var oldChain = GetChain((InvocationExpressionSyntax)node, _semanticModel);
            var source = (ExpressionSyntax)oldChain[0];
            var enumerableSource = SyntaxFactory.InvocationExpression(
                SyntaxFactory.ParseExpression("global::System.Linq.Enumerable.AsEnumerable"),
                SyntaxFactory.ArgumentList(SyntaxFactory.SingletonSeparatedList(SyntaxFactory.Argument(source.WithoutTrivia()))));
            var rewritten = node.ReplaceNode(source, enumerableSource.WithTriviaFrom(source));

            var newChain = new List<SyntaxNode>();
            SyntaxNode current = rewritten;
            for (var i = oldChain.Count - 1; i > 0; i--)
            {
                newChain.Insert(0, current);
                current = ((MemberAccessExpressionSyntax)((InvocationExpressionSyntax)current).Expression).Expression;
            }
            newChain.Insert(0, current);

            FluentToComprehensionMap = MoveMap(oldChain, newChain, fluentToComprehensionMap);
            FluentLambdaToComprehensionNodeMap = MoveMap(
                node.DescendantNodes().OfType<LambdaExpressionSyntax>().ToList<SyntaxNode>(),
                rewritten.DescendantNodes().OfType<LambdaExpressionSyntax>().ToList<SyntaxNode>(),
                fluentLambdaToComprehensionNodeMap);

            return rewritten;
        }

        static Dictionary<SyntaxNode, NodeInfo> MoveMap(IList<SyntaxNode> oldNodes, IList<SyntaxNode> newNodes, Dictionary<SyntaxNode, NodeInfo> oldMap)
        {
            var newMap = new Dictionary<SyntaxNode, NodeInfo>();
            var used = new HashSet<SyntaxNode>();

            for (var i = 0; i < oldNodes.Count; i++)
            {
                if (oldMap == null)
                {
                    newMap[newNodes[i]] = new NodeInfo(oldNodes[i]);
                    continue;
                }

                var key = oldMap.Keys.FirstOrDefault(k => !used.Contains(k) && SyntaxFactory.AreEquivalent(k, oldNodes[i]));
                if (key != null)
                {
                    used.Add(key);
                    newMap[newNodes[i]] = oldMap[key];
                }
            }

            return newMap;
        }

        /// <summary>
        /// The source of a chain of LINQ operator calls, then the calls from the innermost out.
        /// </summary>
        static List<SyntaxNode> GetChain(InvocationExpressionSyntax invocation, SemanticModel semanticModel)
        {
            var calls = invocation.GetOperatorChain(semanticModel, (method, receiver) => IsOperatorOfChain(method.ContainingType, receiver), out var source);
            return new SyntaxNode[] { source }.Concat(calls).ToList();

            // A Queryable operator belongs to the chain when it works on a query (AsQueryable over a collection is the source).
            bool IsOperatorOfChain(INamedTypeSymbol type, ExpressionSyntax receiver) =>
                type.ToDisplayString() == "System.Linq.Enumerable" ||
                type.ToDisplayString() == "System.Linq.Queryable" && semanticModel.GetTypeInfo(receiver).Type is ITypeSymbol receiverType &&
                (receiverType.ToDisplayString() == "System.Linq.IQueryable" || receiverType.AllInterfaces.Any(i => i.ToDisplayString() == "System.Linq.IQueryable"));
        }

        bool IsQueryableOperator(SyntaxNode call) =>
            (_semanticModel.GetSymbolInfo(call).Symbol as IMethodSymbol)?.ContainingType.ToDisplayString() == "System.Linq.Queryable";
    }
}
