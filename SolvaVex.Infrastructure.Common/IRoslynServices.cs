/*
 * Gathers the Roslyn operations the extension calls behind one interface, so callers depend on
 * this contract rather than on Roslyn and editor wiring.
 */
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.Infrastructure.Common
{
	public interface IRoslynServices
	{
		SemanticModel    GetSemanticModel(SyntaxTree syntaxTree);
		SemanticModel    GetSemanticModel(string forPath);

		SyntaxTree       ParseCodeFromFile(string fullPath);
		SyntaxTree       ParseCodeFromView(IVsTextView view);

		/// <summary>
		/// CanBeNull marks that a null result is allowed, so callers must check it before use.
		/// </summary>
		[CanBeNull]
		ITypeSymbol GetTypeSymbolByMetadataName(string metadataName);

		ExtractMethodResult ExtractMethod(SyntaxNode nodeToExtract);

		Workspace GetVisualStudioWorkspace();
	}
}
