/*
 * Instruments code for prediction by turning a method into a local function instead of a delegate.
 * CreateDelegateOrLocalFunction builds an annotated, empty-bodied local function whose name
 * carries the "_SolvaVexStaticMethod" marker. UpdateStatement later copies the method's parameters
 * and body into it, and GetNewIdentifierToCall yields its name for call sites. Local functions are
 * added to the method kinds that get logged. Is-pattern expressions, and out arguments inside if
 * conditions, are wrapped or followed by log expressions.
 */
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Services.Predict;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common;
using static Microsoft.CodeAnalysis.CSharp.SyntaxFactory;
#pragma warning disable 618

namespace SolvaVex.VisualStudio15
{
    public class InstrumentingRewriterVS15 : InstrumentingRewriter
    {
        public InstrumentingRewriterVS15(SemanticModel semanticModel, int predictionBeginSpan, int predictionEndSpan, IEnumerable<InvocationExpressionSyntax> invocationsToExecute, IRoslynServices roslynServices, NodeMap nodeMap) : base(semanticModel, predictionBeginSpan, predictionEndSpan, roslynServices, invocationsToExecute, nodeMap)
        {
        }

        /// <summary>
        /// A local function is itself callable, so the statement is returned unchanged with no
        /// wrapping.
        /// </summary>
        protected override SyntaxNode GetDelegateOrLocalFunction(StatementSyntax statement)
        {
            return statement;
        }

        protected override SyntaxToken GetNewIdentifierToCall(StatementSyntax statement)
        {
            // Precondition: the statement must be a LocalFunctionStatementSyntax, otherwise the
            // cast throws InvalidCastException.
            return ((LocalFunctionStatementSyntax) statement).Identifier;
        }

        protected override StatementSyntax CreateDelegateOrLocalFunction(MethodDeclarationSyntax method, IMethodSymbol methodSymbol)
        {
            // The name gains "_SolvaVexStaticMethod", the marker the suffix rewriter looks for in
            // named arguments. The body starts empty and is filled by UpdateStatement.
            var localFunctionStatement = LocalFunctionStatement(method.ReturnType, Identifier(method.Identifier.Text + "_SolvaVexStaticMethod")).WithTypeParameterList(method.TypeParameterList)
                .WithBody(Block(new SyntaxList<StatementSyntax>()));
            // NewStatementAnnotation marks the local function as an inserted statement.
            return (LocalFunctionStatementSyntax)GetDelegateOrLocalFunction(localFunctionStatement).WithAdditionalAnnotations(NewStatementAnnotation);;
        }

        public override SyntaxNode UpdateStatement(SyntaxNode node, MethodDeclarationSyntax method)
        {
            // Both Body and ExpressionBody are copied, so the local function keeps whichever form
            // the method uses and the other stays null.
            return ((LocalFunctionStatementSyntax) node).WithParameterList(method.ParameterList)
                .WithBody(method.Body)
                .WithExpressionBody(method.ExpressionBody)
                .WithSemicolonToken(method.SemicolonToken);
        }

        protected override bool IsNeedToLogMethodKind(MethodKind methodKind)
        {
            // Local functions are logged in addition to every kind the base accepts.
            if (methodKind == MethodKind.LocalFunction)
                return true;
            return base.IsNeedToLogMethodKind(methodKind);
        }

        protected override void AddOutsExpressions(IfStatementSyntax node, List<StatementSyntax> statements)
        {
            // Every out argument in the condition, except discarded declarations, is logged,
            // including those in nested calls, in source order.
            var outExpressionArguments = node.Condition
                .DescendantNodes()
                .OfType<ArgumentSyntax>()
                .Where(arg => arg.RefOrOutKeyword.Kind() == SyntaxKind.OutKeyword)
                .Where(arg => !((arg.Expression as DeclarationExpressionSyntax)?.Designation is DiscardDesignationSyntax))
                .ToList();
            
            // One expression statement per out argument is appended after whatever is already in
            // the list.
            statements.AddRange(
                outExpressionArguments.Select(GetOutArgumentLogExpression)
                    .Select(SyntaxFactory.ExpressionStatement));
        }

        public override SyntaxNode VisitIsPatternExpression(IsPatternExpressionSyntax node)
        {
            // Children are rewritten first, then the rewritten pattern is wrapped, with the
            // original node passed as the logging key.
            var result = base.VisitIsPatternExpression(node);
            return GetLogObjectExpression(node, (ExpressionSyntax)result);
        }

        private ExpressionSyntax GetOutArgumentLogExpression(ArgumentSyntax @out)
        {
            // "out var x" is logged through the identifier x, since the declaration itself cannot
            // be read as a value. A plain "out y" logs the expression y.
            var declaration = @out.Expression as DeclarationExpressionSyntax;
            if (declaration != null)
            {
                return GetLogObjectExpression(@out, IdentifierName(((SingleVariableDesignationSyntax) declaration.Designation).Identifier));
            }
            return GetLogObjectExpression(@out, @out.Expression);
        }
    }
}
