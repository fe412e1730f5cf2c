/*
 * Prefixes static method calls made by their bare name with the name of the method's containing
 * type, so Max(a, b) becomes Math.Max(a, b) when Max binds to Math.Max. Children are rewritten
 * first, and then the semantic model decides whether each call qualifies.
 */
using DebuggerShared.Extension_Methods;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Roslyn.SyntaxRewriters
{
    /// <summary>
    /// Qualifies unqualified calls to static methods with the name of their containing type.
    /// </summary>
    public class StaticUsingRewriter : Microsoft.CodeAnalysis.CSharp.CSharpSyntaxRewriter
    {
        private readonly SemanticModel _semanticModel;

        public StaticUsingRewriter(SemanticModel semanticModel)
        {
            _semanticModel = semanticModel;
        }

        public override SyntaxNode VisitInvocationExpression(InvocationExpressionSyntax node)
        {
            // visit children first
            var result = (InvocationExpressionSyntax)base.VisitInvocationExpression(node);

            // Only plain identifier calls qualify. Member accesses and generic calls such as
            // Foo<int>() use other syntax types and are returned unchanged.
            var iname = result.Expression as IdentifierNameSyntax;
            if (iname != null)
            {
                // The symbol is looked up on the original node, because the rewritten result may
                // be a new node outside the tree the model was built from.
                var method = _semanticModel.GetSymbolInfo(node).Symbol as IMethodSymbol;
                if (method != null && method.IsStatic)
                {
                    // Only the type's simple name is used, with no namespace and no type
                    // arguments.
                    var expr = SyntaxFactory.MemberAccessExpression(
                        Microsoft.CodeAnalysis.CSharp.SyntaxKind.SimpleMemberAccessExpression,
                        SyntaxFactory.IdentifierName(SyntaxFactory.Identifier(method.ContainingType.Name)),
                        SyntaxFactory.IdentifierName(iname.Identifier));
                    return result.ReplaceNode(result, result.Update(expr, result.ArgumentList));
                }
            }

            return result;
        }
    }

}
