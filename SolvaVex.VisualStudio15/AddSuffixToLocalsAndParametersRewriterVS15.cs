/*
 * Renames identifiers for the suffix rewriter, adding cases for local functions, named arguments
 * and variable designations. While a local function is being visited, the suffix becomes one
 * underscore more than the nesting depth, so names inside nested local functions get longer
 * suffixes than outer ones. References to local-function parameters, and the single-variable
 * designations of out and pattern variables, take whatever suffix is current. Named arguments in
 * calls to generated "_SolvaVexStaticMethod" functions take the suffix plus one extra underscore.
 */
using System.Linq;
using DebuggerShared.Roslyn.SyntaxRewriters;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using static Microsoft.CodeAnalysis.CSharp.SyntaxFactory;

namespace SolvaVex.VisualStudio15
{
    internal class AddSuffixToLocalsAndParametersRewriterVS15 : AddSuffixToLocalsAndParametersRewriter
    {
        /// <summary>
        /// Current local-function nesting depth; it drives the value of Suffix while the body is
        /// visited.
        /// </summary>
        private int _localFunctionCounter;

        public AddSuffixToLocalsAndParametersRewriterVS15(SemanticModel model, string suffix) : base(model, suffix)
        {
        }

        public override SyntaxNode VisitIdentifierName(IdentifierNameSyntax node)
        {
            var symbol = _model.GetSymbolInfo(node).Symbol;
            // Only parameters whose containing symbol is a local function are renamed here; every
            // other identifier goes to the base rewriter. Trailing trivia is copied so spacing
            // after the name is kept.
            if (symbol != null && symbol.Kind== SymbolKind.Parameter && ((IMethodSymbol)symbol.ContainingSymbol).MethodKind == MethodKind.LocalFunction)
            {
                return IdentifierName(node.Identifier +Suffix).WithTrailingTrivia(node.Identifier.TrailingTrivia);
            }
            return base.VisitIdentifierName(node);
        }

        public override SyntaxNode VisitNameColon(NameColonSyntax node)
        {
            //just for to handle the localFunction local call. 
            var call = node.Ancestors().OfType<InvocationExpressionSyntax>().FirstOrDefault();
            // Only named arguments of calls to the generated "_SolvaVexStaticMethod" functions are
            // renamed, with an extra trailing underscore. Other name-colons are returned as they
            // are and their children are not visited.
            if (call != null && call.Expression.ToString().Contains("_SolvaVexStaticMethod"))
            {
                // With Suffix "__", a named argument "x:" in a call to Foo_SolvaVexStaticMethod
                // becomes "x___:".
                return node.Update(IdentifierName(((SimpleNameSyntax) node.Name).Identifier + Suffix + "_"), node.ColonToken);
            }
            return node;
        }

        public override SyntaxNode VisitLocalFunctionStatement(LocalFunctionStatementSyntax node)
        {
            // Depth 1 gives Suffix "__" and depth 2 gives "___". On return to depth 0, Suffix
            // becomes "_" whatever suffix the constructor received.
            _localFunctionCounter++;
            Suffix = "_" + new string('_',_localFunctionCounter);
            var visitLocalFunctionStatement = base.VisitLocalFunctionStatement(node);
            _localFunctionCounter--;
            Suffix = "_" + new string('_', _localFunctionCounter);
            return visitLocalFunctionStatement;
        }


        public override SyntaxNode VisitSingleVariableDesignation(SingleVariableDesignationSyntax node)
        {
            // Every designation such as "out var x" or "is int x" gains the current suffix and
            // keeps its original trivia.
            return node.Update(Identifier(node.Identifier + Suffix).WithTriviaFrom(node.Identifier));
        }
    }
}
