using System.Linq;
using DebuggerShared.Services;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Visualizer.Tracepoints
{
    /// <summary>
    /// A setter breakpoint's condition and a setter tracepoint's message speak from inside the setter:
    /// 'this' is the object that owns the property and 'value' the value being set. To evaluate them at
    /// the current break state instead, 'this' becomes the owner's object id and 'value' the property
    /// read on it (the value it holds now).
    /// </summary>
    public static class SetterExperessionCalculator
    {
        /// <returns>The rewritten expression; null when it needs the owner and the breakpoint has no object id.</returns>
        public static string CalculateSimulatedSetterExpression(string expression, SetterBreakpointAdditionalData additionalData)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return expression;
            }

            var rewriter = new SetterKeywordsRewriter(additionalData);
            var rewritten = rewriter.Visit(SyntaxFactory.ParseExpression(expression));
            if (!rewriter.Rewrote)
            {
                return expression;
            }
            return string.IsNullOrEmpty(additionalData.ObjectId) ? null : rewritten.ToFullString();
        }

        private class SetterKeywordsRewriter : CSharpSyntaxRewriter
        {
            private readonly SetterBreakpointAdditionalData _additionalData;

            public SetterKeywordsRewriter(SetterBreakpointAdditionalData additionalData)
            {
                _additionalData = additionalData;
            }

            public bool Rewrote { get; private set; }

            private ExpressionSyntax Owner => SyntaxFactory.ParenthesizedExpression(SyntaxFactory.ParseExpression(_additionalData.ObjectId ?? "this"));

            public override SyntaxNode VisitThisExpression(ThisExpressionSyntax node)
            {
                Rewrote = true;
                return Owner.WithTriviaFrom(node);
            }

            public override SyntaxNode VisitIdentifierName(IdentifierNameSyntax node)
            {
                // Only the setter's own 'value': not a member named value (x.value), a named argument nor a lambda's parameter.
                var isMemberName = node.Parent is MemberAccessExpressionSyntax memberAccess && memberAccess.Name == node;
                var isLambdaParameter = node.Ancestors().Any(a => a is SimpleLambdaExpressionSyntax simple && simple.Parameter.Identifier.ValueText == "value" ||
                    a is ParenthesizedLambdaExpressionSyntax parenthesized && parenthesized.ParameterList.Parameters.Any(p => p.Identifier.ValueText == "value"));
                if (node.Identifier.ValueText != "value" || isMemberName || node.Parent is NameColonSyntax || isLambdaParameter)
                {
                    return base.VisitIdentifierName(node);
                }
                Rewrote = true;
                return SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, Owner,
                    SyntaxFactory.IdentifierName(_additionalData.PropertyName)).WithTriviaFrom(node);
            }
        }
    }
}
