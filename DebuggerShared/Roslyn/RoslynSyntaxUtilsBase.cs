/*
 * Chooses which part of a C# statement is shown while stepping, builds one expression the debugger
 * evaluates for a chain of invocations, and guesses whether an expression has side effects. The
 * class holds no state, so its methods can be called in any order; its virtual members, several of
 * which return fixed answers, can be overridden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Visualizer.Controller;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Shared.Extensions;
using SolvaVex.Infrastructure.Common.Extensions;


namespace DebuggerShared.Roslyn
{
    public class RoslynSyntaxUtilsBase
    {
        /// <summary>
        /// Each pair becomes a member E0, E1, ... of one anonymous object, so all invocations are
        /// evaluated left to right and only the last one's value is read; for Foo() and Bar(x) the
        /// result is new {E0 = Foo(),E1 = Bar(x)}.E1, nse.
        /// </summary>
        public virtual string GetPredictExpressionToEvaluate(List<Tuple<SyntaxNode, SemanticModel>> evaluatedInvocations)
        {
            var args = evaluatedInvocations.Select((tuple, idx) => string.Format("E{0} = {1}", idx, GetEvaluationString(tuple.Item2, tuple.Item1))).ToDelimitedString(",");
            return string.Format("new {{{0}}}.E{1}, nse", args, evaluatedInvocations.Count - 1);
        }

        protected string GetEvaluationString(SemanticModel model, SyntaxNode n)
        {
            // A void call can't be the value of an anonymous-type member, so it is run inside a
            // Func<int> lambda that returns 1 only to give the member a value.
            if (model.GetSymbolInfo(n).Symbol.IsVoidMethod())
                return "new System.Func<int>(() => {" + n.AugmentToString() + "; return 1;}).Invoke()";
            return n.AugmentToString();
        }

        public virtual bool IsLocalFunctionSymbol(IMethodSymbol symbol) { return false; }
        public virtual bool IsLocalFunctionNode(SyntaxNode node) { return false; }

        public virtual bool CanBeVisualized(SyntaxNode node)
        {
            return node is VariableDeclaratorSyntax ||
            node is VariableDeclarationSyntax ||
            node is CatchFilterClauseSyntax ||
            node is ParenthesizedLambdaExpressionSyntax ||
            node is SimpleLambdaExpressionSyntax ||
            node is FieldDeclarationSyntax ||
            node is SelectClauseSyntax ||
            node is QueryClauseSyntax ||
            node is ArrowExpressionClauseSyntax ||
            node is StatementSyntax;
        }

        /// <summary>
        /// Maps a statement or clause to the sub-node shown while stepping, e.g. the condition of
        /// an if or the first declarator of a declaration, while switch statements and declarators
        /// stay whole. Types with no case give null, as do a bare return and a using with a
        /// declaration; a throw with no expression falls back to the statement. Only for and
        /// foreach loops use debuggerPostion.
        /// </summary>
        public virtual SyntaxNode GetNodeToVisualize(SyntaxNode simplifiable, int debuggerPostion)
        {
            return new Extension_Methods.DotNet_Extensions.SwitchOnType<SyntaxNode, SyntaxNode>(simplifiable)
                .Case((IfStatementSyntax n) => n.Condition)
                .Case((DoStatementSyntax n) => n.Condition)
                .Case((WhileStatementSyntax n) => n.Condition)
                .Case((CatchFilterClauseSyntax n) => n.FilterExpression)
                .Case((SwitchStatementSyntax n) => n)
                .Case((UsingStatementSyntax n) => n.Expression)
                .Case((ReturnStatementSyntax n) => n.Expression)
                .Case((ArrowExpressionClauseSyntax n) => n.Expression)
                .Case((AnonymousMethodExpressionSyntax n) => n.Block)
                .Case((ParenthesizedLambdaExpressionSyntax n) => n.Body)
                .Case((SimpleLambdaExpressionSyntax n) => n.Body)
                .Case((FromClauseSyntax n) => n.Expression)
                .Case((SelectClauseSyntax n) => n.Expression)
                .Case((WhereClauseSyntax n) => n.Condition)
                .Case((VariableDeclaratorSyntax n) => n)
                .Case((VariableDeclarationSyntax n) => n.Variables.First())
                .Case((ExpressionStatementSyntax n) => n.Expression)
                .Case((ThrowStatementSyntax n) => (SyntaxNode)n.Expression ?? n)
                .Case((ForStatementSyntax n) => SimplifyStatementFinder.HandleForStatement(n, debuggerPostion))
                .Case((ForEachStatementSyntax n) => SimplifyStatementFinder.HandleForeachStatement(n, debuggerPostion))
                .Default(n => null);
        }

        public virtual SyntaxNodeOrToken GetDeclarationExpressionIdentifier(SyntaxNode expression) { return expression; }
        /// <summary>
        /// Answers true for a known side effect, false when this node adds none, and null when it
        /// can't tell: x += 1 gives true, a literal false, Foo() null.
        /// </summary>
        public virtual bool? SyntaxNodeHasSideEffect(SyntaxNode expression)
        {
            if (expression.Kind().In(RoslynConsts.Assignments.Concat(RoslynConsts.MutatingUnaryOperators)))
                return true;
            if (expression is ForEachStatementSyntax)// Since we can't find out if the enumerator has side-effect - be pessimistic
                return true;
            if (!(expression is ExpressionSyntax))
                return false;
            if (expression is InterpolatedStringExpressionSyntax
                || expression is ElementBindingExpressionSyntax
                || expression is PredefinedTypeSyntax
                || expression is LiteralExpressionSyntax
                || expression is TypeOfExpressionSyntax)
                return false;
            //Parenthesized and Cast can contain inner expressions with side effects
            if (expression is ParenthesizedExpressionSyntax || expression is CastExpressionSyntax)
                return false;
            return null;
        }
        public virtual IEnumerable<SyntaxNode> GetMethodParameters(SyntaxNode node)
        {
            // Gives null for anything that isn't a method, constructor, destructor or operator
            // declaration.
            return (node as BaseMethodDeclarationSyntax)?.ParameterList.Parameters;
        }

        public virtual bool SwitchHasPatternSyntax(SwitchStatementSyntax switchSyntax)
        {
            return false;
        }
    }
}
