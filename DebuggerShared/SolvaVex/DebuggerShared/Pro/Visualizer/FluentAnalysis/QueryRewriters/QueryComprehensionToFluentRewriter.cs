using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.DebuggerShared.Pro.Visualizer.FluentAnalysis.QueryRewriters
{
    /// <summary>
    /// Rewrites a query expression (from ... select/group) into the method calls the compiler makes of it
    /// (Where, Select, SelectMany, Join, GroupJoin, OrderBy/ThenBy, GroupBy). Range variables that live
    /// together are carried in one anonymous object (the transparent identifier). Each call made maps to the
    /// clause it came from (<see cref="FluentToComprehensionMap"/>), the source expression to its from clause,
    /// and each lambda made to the expression it evaluates (<see cref="FluentLambdaToComprehensionNodeMap"/>).
    /// </summary>
    public class QueryComprehensionToFluentRewriter : CSharpSyntaxRewriter
    {
        const string TransparentIdentifier = "__SolvaVexRange";

        readonly SemanticModel _semanticModel;
        readonly ILambdaAnnotationGenerator _lambdaAnnotationGenerator;
        readonly RangeVariablesComparer _rangeVariablesComparer = new RangeVariablesComparer();

        public QueryComprehensionToFluentRewriter(SemanticModel semanticModel, ILambdaAnnotationGenerator lambdaAnnotationGenerator)
        {
            _semanticModel = semanticModel;
            _lambdaAnnotationGenerator = lambdaAnnotationGenerator;
        }

        public Dictionary<SyntaxNode, NodeInfo> FluentToComprehensionMap { get; } = new Dictionary<SyntaxNode, NodeInfo>();

        public Dictionary<SyntaxNode, NodeInfo> FluentLambdaToComprehensionNodeMap { get; } = new Dictionary<SyntaxNode, NodeInfo>();

        public override SyntaxNode VisitQueryExpression(QueryExpressionSyntax node)
        {
            var from = node.FromClause;
            ExpressionSyntax current = from.Expression.WithoutTrivia();

            if (from.Type != null)
            {
                current = Invoke(current, SyntaxFactory.GenericName(SyntaxFactory.Identifier("Cast"), SyntaxFactory.TypeArgumentList(SyntaxFactory.SingletonSeparatedList(from.Type.WithoutTrivia()))));
            }

            FluentToComprehensionMap[current] = new NodeInfo(from.FromKeyword, from);

            var rangeVariables = new List<SyntaxToken> { from.Identifier };
            var body = node.Body;
            var operatorsAdded = 0;

            while (true)
            {
                foreach (var clause in body.Clauses)
                {
                    current = RewriteClause(clause, current, rangeVariables);
                    operatorsAdded++;
                }

                var selectOrGroup = body.SelectOrGroup;
                if (selectOrGroup is SelectClauseSyntax select)
                {
                    if (!(operatorsAdded > 0 && IsRangeVariable(select.Expression, rangeVariables)))
                    {
                        var selector = Lambda(rangeVariables, select.Expression, new NodeInfo(select.Expression));
                        current = Invoke(current, "Select", selector);
                        FluentToComprehensionMap[current] = new NodeInfo(select.SelectKeyword, select);
                        operatorsAdded++;
                    }
                }
                else if (selectOrGroup is GroupClauseSyntax group)
                {
                    var keySelector = Lambda(rangeVariables, group.ByExpression, new NodeInfo(group.ByExpression));
                    current = IsRangeVariable(group.GroupExpression, rangeVariables)
                        ? Invoke(current, "GroupBy", keySelector)
                        : Invoke(current, "GroupBy", keySelector, Lambda(rangeVariables, group.GroupExpression, new NodeInfo(group.GroupExpression)));
                    FluentToComprehensionMap[current] = new NodeInfo(group.GroupKeyword, group);
                    operatorsAdded++;
                }

                if (body.Continuation == null)
                {
                    return current;
                }

                rangeVariables = new List<SyntaxToken> { body.Continuation.Identifier };
                body = body.Continuation.Body;
            }
        }

        ExpressionSyntax RewriteClause(QueryClauseSyntax clause, ExpressionSyntax current, List<SyntaxToken> rangeVariables)
        {
            switch (clause)
            {
                case WhereClauseSyntax where:
                {
                    var result = Invoke(current, "Where", Lambda(rangeVariables, where.Condition, new NodeInfo(where.Condition)));
                    FluentToComprehensionMap[result] = new NodeInfo(where.WhereKeyword, where);
                    return result;
                }
                case LetClauseSyntax let:
                {
                    var projection = Lambda(rangeVariables, AddRangeVariable(rangeVariables, let.Identifier, let.Expression), new NodeInfo(let.Expression, let.Identifier));
                    var result = Invoke(current, "Select", projection);
                    FluentToComprehensionMap[result] = new NodeInfo(let.LetKeyword, let);
                    rangeVariables.Add(let.Identifier);
                    return result;
                }
                case FromClauseSyntax from:
                {
                    var collectionExpression = from.Type == null
                        ? from.Expression
                        : Invoke(SyntaxFactory.ParenthesizedExpression(from.Expression.WithoutTrivia()), SyntaxFactory.GenericName(SyntaxFactory.Identifier("Cast"), SyntaxFactory.TypeArgumentList(SyntaxFactory.SingletonSeparatedList(from.Type.WithoutTrivia()))));
                    var collectionSelector = Lambda(rangeVariables, collectionExpression, new NodeInfo(from.Expression));
                    var resultSelector = Lambda(rangeVariables, from.Identifier, AddRangeVariable(rangeVariables, from.Identifier, SyntaxFactory.IdentifierName(from.Identifier.ValueText)), new NodeInfo(from, from.Identifier));
                    var result = Invoke(current, "SelectMany", collectionSelector, resultSelector);
                    FluentToComprehensionMap[result] = new NodeInfo(from.FromKeyword, from);
                    rangeVariables.Add(from.Identifier);
                    return result;
                }
                case JoinClauseSyntax join:
                {
                    var inner = join.Type == null
                        ? (ExpressionSyntax)join.InExpression.WithoutTrivia()
                        : Invoke(SyntaxFactory.ParenthesizedExpression(join.InExpression.WithoutTrivia()), SyntaxFactory.GenericName(SyntaxFactory.Identifier("Cast"), SyntaxFactory.TypeArgumentList(SyntaxFactory.SingletonSeparatedList(join.Type.WithoutTrivia()))));
                    var outerKey = Lambda(rangeVariables, join.LeftExpression, new NodeInfo(join.LeftExpression));
                    var innerKey = Lambda(new List<SyntaxToken> { join.Identifier }, join.RightExpression, new NodeInfo(join.RightExpression));
                    var joined = join.Into?.Identifier ?? join.Identifier;
                    var resultSelector = Lambda(rangeVariables, joined, AddRangeVariable(rangeVariables, joined, SyntaxFactory.IdentifierName(joined.ValueText)), new NodeInfo(join, joined));
                    var result = Invoke(current, join.Into == null ? "Join" : "GroupJoin", SyntaxFactory.Argument(inner), outerKey, innerKey, resultSelector);
                    FluentToComprehensionMap[result] = new NodeInfo(join.JoinKeyword, join);
                    rangeVariables.Add(joined);
                    return result;
                }
                case OrderByClauseSyntax orderBy:
                {
                    var result = current;
                    var first = true;
                    foreach (var ordering in orderBy.Orderings)
                    {
                        var descending = ordering.AscendingOrDescendingKeyword.IsKind(SyntaxKind.DescendingKeyword);
                        var method = (first ? "OrderBy" : "ThenBy") + (descending ? "Descending" : string.Empty);
                        result = Invoke(result, method, Lambda(rangeVariables, ordering.Expression, new NodeInfo(ordering.Expression)));
                        FluentToComprehensionMap[result] = first ? new NodeInfo(orderBy.OrderByKeyword, ordering) : new NodeInfo(ordering);
                        first = false;
                    }

                    return result;
                }
                default:
                    return current;
            }
        }

        bool IsRangeVariable(ExpressionSyntax expression, List<SyntaxToken> rangeVariables) =>
            rangeVariables.Count == 1 && expression is IdentifierNameSyntax identifier && _rangeVariablesComparer.Equals(identifier.Identifier, rangeVariables[0]);

        /// <summary>
        /// The anonymous object that carries the range variables in scope and a new one.
        /// </summary>
        ExpressionSyntax AddRangeVariable(List<SyntaxToken> rangeVariables, SyntaxToken newVariable, ExpressionSyntax value)
        {
            var members = rangeVariables
                .Select(v => SyntaxFactory.AnonymousObjectMemberDeclarator(SyntaxFactory.NameEquals(v.ValueText), ReferenceTo(v, rangeVariables)))
                .Concat(new[] { SyntaxFactory.AnonymousObjectMemberDeclarator(SyntaxFactory.NameEquals(newVariable.ValueText), value) });

            return SyntaxFactory.AnonymousObjectCreationExpression(SyntaxFactory.SeparatedList(members));
        }

        static ExpressionSyntax ReferenceTo(SyntaxToken rangeVariable, List<SyntaxToken> rangeVariables) =>
            rangeVariables.Count == 1
                ? (ExpressionSyntax)SyntaxFactory.IdentifierName(rangeVariable.ValueText)
                : SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName(TransparentIdentifier), SyntaxFactory.IdentifierName(rangeVariable.ValueText));

        ArgumentSyntax Lambda(List<SyntaxToken> rangeVariables, ExpressionSyntax body, NodeInfo nodeInfo) =>
            MakeLambda(new[] { ParameterFor(rangeVariables) }, ReplaceRangeVariables(body, rangeVariables), nodeInfo);

        /// <summary>
        /// A result selector (outer, joined) => body, for SelectMany, Join and GroupJoin.
        /// </summary>
        ArgumentSyntax Lambda(List<SyntaxToken> rangeVariables, SyntaxToken joined, ExpressionSyntax body, NodeInfo nodeInfo) =>
            MakeLambda(new[] { ParameterFor(rangeVariables), SyntaxFactory.Parameter(SyntaxFactory.Identifier(joined.ValueText)) }, body, nodeInfo);

        static ParameterSyntax ParameterFor(List<SyntaxToken> rangeVariables) =>
            SyntaxFactory.Parameter(SyntaxFactory.Identifier(rangeVariables.Count == 1 ? rangeVariables[0].ValueText : TransparentIdentifier));

        ArgumentSyntax MakeLambda(ParameterSyntax[] parameters, ExpressionSyntax body, NodeInfo nodeInfo)
        {
            LambdaExpressionSyntax lambda = parameters.Length == 1
                ? (LambdaExpressionSyntax)SyntaxFactory.SimpleLambdaExpression(parameters[0], body.WithoutTrivia())
                : SyntaxFactory.ParenthesizedLambdaExpression(SyntaxFactory.ParameterList(SyntaxFactory.SeparatedList(parameters)), body.WithoutTrivia());

            lambda = lambda.WithAdditionalAnnotations(_lambdaAnnotationGenerator.GenerateLambdaAnnotation());
            FluentLambdaToComprehensionNodeMap[lambda] = nodeInfo;
            return SyntaxFactory.Argument(lambda);
        }

        ExpressionSyntax ReplaceRangeVariables(ExpressionSyntax expression, List<SyntaxToken> rangeVariables)
        {
            if (rangeVariables.Count == 1)
            {
                return expression;
            }

            var references = expression.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>().Where(n => RefersToRangeVariable(n, rangeVariables)).ToList();
            return expression.ReplaceNodes(references, (original, _) => ReferenceTo(original.Identifier, rangeVariables).WithTriviaFrom(original));
        }

        bool RefersToRangeVariable(IdentifierNameSyntax identifier, List<SyntaxToken> rangeVariables)
        {
            if (!rangeVariables.Contains(identifier.Identifier, _rangeVariablesComparer))
            {
                return false;
            }

            if (identifier.Parent is MemberAccessExpressionSyntax memberAccess && memberAccess.Name == identifier || identifier.Parent is NameEqualsSyntax || identifier.Parent is NameColonSyntax)
            {
                return false;
            }

            if (_semanticModel != null && identifier.SyntaxTree == _semanticModel.SyntaxTree)
            {
                return _semanticModel.GetSymbolInfo(identifier).Symbol is IRangeVariableSymbol;
            }

            return true;
        }

        ExpressionSyntax Invoke(ExpressionSyntax target, string method, params ArgumentSyntax[] arguments) =>
            Invoke(target, SyntaxFactory.IdentifierName(method), arguments);

        static ExpressionSyntax Invoke(ExpressionSyntax target, SimpleNameSyntax method, params ArgumentSyntax[] arguments)
        {
            if (!(target is IdentifierNameSyntax || target is MemberAccessExpressionSyntax || target is InvocationExpressionSyntax || target is ParenthesizedExpressionSyntax || target is ElementAccessExpressionSyntax || target is ThisExpressionSyntax))
            {
                target = SyntaxFactory.ParenthesizedExpression(target);
            }

            return SyntaxFactory.InvocationExpression(
                SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, target, method),
                SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList(arguments)));
        }
    }
}
