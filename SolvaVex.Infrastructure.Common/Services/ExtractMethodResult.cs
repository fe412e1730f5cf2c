/*
 * Immutable holder for three Roslyn objects produced by a method extraction: an invocation
 * expression, a method declaration node and a semantic model. All are set once in the constructor
 * and are not checked for null.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.Infrastructure.Common.Services
{
    public class ExtractMethodResult
    {
        public ExtractMethodResult(InvocationExpressionSyntax invocation, MethodDeclarationSyntax methodDeclarationNode, SemanticModel transformedModel)
        {
            Invocation = invocation;
            MethodDeclarationNode = methodDeclarationNode;
            TransformedModel = transformedModel;
        }

        public MethodDeclarationSyntax MethodDeclarationNode { get; private set; }

        public SemanticModel TransformedModel { get; private set; }

        public InvocationExpressionSyntax Invocation { get; private set; }
    }
}
