/*
 * Extracts a syntax node into a new method by calling Roslyn's C# extract-method service, which is
 * loaded by reflection and called through dynamic. ExtractMethod hands off to
 * CallVisualStudioExtractMethod. That method gets the workspace document through the
 * RoslynServicesPostVS14 passed to the constructor and blocks until extraction finishes. It
 * returns the new call site, the new method declaration and a semantic model of the rewritten
 * document.
 */
using System;
using SolvaVex.Infrastructure.Common.Services;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using ReflectionMagic;

namespace SolvaVex.VisualStudio14.Roslyn
{
	public class ExtractMethodService
    {
		private readonly RoslynServicesPostVS14 _roslynServicesPostVS14;

		public ExtractMethodService(RoslynServicesPostVS14 roslynServicesPostVS14)
	    {
		    _roslynServicesPostVS14 = roslynServicesPostVS14;
	    }
		public ExtractMethodResult ExtractMethod(SyntaxNode nodeToExtract)
		{
			return CallVisualStudioExtractMethod(nodeToExtract);
		}

		private ExtractMethodResult CallVisualStudioExtractMethod(SyntaxNode nodeToExtract)
		{
			var extractMethodService = GetExtractMethodService();

			var document = _roslynServicesPostVS14.GetDocument(nodeToExtract.SyntaxTree.FilePath);
			// The span comes from the node's own tree, so the document gets that tree's root;
			// otherwise the span could index different text when the workspace copy has changed.
			document = document.WithSyntaxRoot(nodeToExtract.SyntaxTree.GetRoot()); 

			dynamic extractionResult = extractMethodService
							.ExtractMethodAsync(document, nodeToExtract.Span, _roslynServicesPostVS14.Workspace.Options, System.Threading.CancellationToken.None)
							.Result;

			SyntaxToken invocationNameToken = (SyntaxToken) extractionResult.InvocationNameToken;
			// This cast assumes the call is a simple one such as NewMethod(x): the name token sits
			// in an IdentifierName whose parent is the invocation.
			InvocationExpressionSyntax invocationExpressionSyntax = (InvocationExpressionSyntax) invocationNameToken.Parent.Parent;

			MethodDeclarationSyntax methodDeclarationSyntax = (MethodDeclarationSyntax) extractionResult.MethodDeclarationNode;

			// The model is taken from the result's document, so it matches the rewritten tree that
			// holds both returned nodes.
			SemanticModel semanticModel = ((Document) extractionResult.Document).GetSemanticModelAsync().Result;
			return new ExtractMethodResult(invocationExpressionSyntax, methodDeclarationSyntax, semanticModel);
		}

		private static dynamic GetExtractMethodService()
		{
			// First throws if no loaded assembly's name contains the features name, and
			// CreateInstance fails if GetType finds no such type.
			var serviceType = AppDomain.CurrentDomain.GetAssemblies()
				.First(a => a.FullName.Contains("Microsoft.CodeAnalysis.CSharp.Features"))
				.GetType("Microsoft.CodeAnalysis.CSharp.ExtractMethod.CSharpExtractMethodService");

			return Activator.CreateInstance(serviceType).AsDynamic();
		}
    }
}
