using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Roslyn
{
    /// <summary>
    /// Declaration and scope questions asked by the quick actions (declaration margin, setter
    /// breakpoints and tracepoints) and by the tracepoint editor's IntelliSense.
    /// </summary>
    public static class RoslynDeclarationExtensions
    {
        public static SyntaxTokenList GetModifiers(this MemberDeclarationSyntax member)
        {
            switch (member)
            {
                case BaseTypeDeclarationSyntax type:
                    return type.Modifiers;
                case BaseMethodDeclarationSyntax method:
                    return method.Modifiers;
                case BasePropertyDeclarationSyntax property:
                    return property.Modifiers;
                case BaseFieldDeclarationSyntax field:
                    return field.Modifiers;
                case DelegateDeclarationSyntax @delegate:
                    return @delegate.Modifiers;
                default:
                    return default(SyntaxTokenList);
            }
        }

        public static bool HasToken(this SyntaxTokenList tokens, SyntaxKind kind)
        {
            return tokens.Any(kind);
        }

        public static bool HasSetter(this PropertyDeclarationSyntax property)
        {
            return property.GetSetter() != null;
        }

        /// <summary>The parameter nodes an executable context (see IsExecutableContext) declares itself.</summary>
        public static IEnumerable<SyntaxNode> GetExecutableContextParameters(this SyntaxNode context)
        {
            switch (context)
            {
                case BaseMethodDeclarationSyntax method:
                    return method.ParameterList.Parameters;
                case AccessorDeclarationSyntax accessor when accessor.Parent?.Parent is IndexerDeclarationSyntax indexer:
                    return indexer.ParameterList.Parameters;
                case LocalFunctionStatementSyntax localFunction:
                    return localFunction.ParameterList.Parameters;
                case SimpleLambdaExpressionSyntax lambda:
                    return new[] { lambda.Parameter };
                case ParenthesizedLambdaExpressionSyntax lambda:
                    return lambda.ParameterList.Parameters;
                case AnonymousMethodExpressionSyntax anonymousMethod when anonymousMethod.ParameterList != null:
                    return anonymousMethod.ParameterList.Parameters;
                default:
                    return Enumerable.Empty<SyntaxNode>();
            }
        }

        /// <summary>
        /// Data flow of an executable context's body from its start up to the statement holding
        /// <paramref name="position"/>: locals declared so far, values flowing in, what is captured.
        /// </summary>
        public static DataFlowAnalysis GetDataFlowInCodeContextUpToPosition(this SemanticModel semanticModel, SyntaxNode context, int position)
        {
            var block = context.GetAssociatedBlock();
            if (block == null)
            {
                var body = (context as AnonymousFunctionExpressionSyntax)?.Body
                           ?? (context as BaseMethodDeclarationSyntax)?.ExpressionBody?.Expression
                           ?? (context as AccessorDeclarationSyntax)?.ExpressionBody?.Expression
                           ?? (context as LocalFunctionStatementSyntax)?.ExpressionBody?.Expression;
                return body is ExpressionSyntax expression ? semanticModel.AnalyzeDataFlow(expression) : null;
            }

            var statements = block.Statements.Where(s => s.SpanStart <= position).ToList();
            if (statements.Count == 0)
            {
                return semanticModel.AnalyzeDataFlow(block);
            }
            return semanticModel.AnalyzeDataFlow(statements.First(), statements.Last());
        }

        /// <summary>
        /// A local or parameter can be evaluated only where the debugger stands in its scope; any other
        /// symbol is not bound to a place.
        /// </summary>
        public static bool IsAccessibleIfLocal(this SemanticModel semanticModel, int debuggerPosition, ISymbol symbol, ImmutableArray<ISymbol> symbolsAvailableAtDebuggerPosition)
        {
            if (!(symbol is ILocalSymbol) && !(symbol is IParameterSymbol))
            {
                return true;
            }

            var available = symbolsAvailableAtDebuggerPosition.IsDefault
                ? semanticModel.LookupSymbols(debuggerPosition)
                : symbolsAvailableAtDebuggerPosition;
            return available.Contains(symbol);
        }

        /// <summary>
        /// The local variables in scope at a position: among the symbols available there (looked up when
        /// none are given).
        /// </summary>
        public static IEnumerable<ILocalSymbol> GetLocalVariablesInContext(this SemanticModel semanticModel, int position, ImmutableArray<ISymbol> availableSymbols)
        {
            var available = availableSymbols.IsDefault ? semanticModel.LookupSymbols(position) : availableSymbols;
            return available.OfType<ILocalSymbol>();
        }
    }
}
