/*
 * Gives the rest of the extension Roslyn documents, syntax trees, semantic models and type symbols
 * from the Visual Studio workspace, looked up by file path or text view. GetDocument is the shared
 * lookup: it tries the current solution first and falls back to an open text view's buffer. Every
 * async Roslyn call is waited on with Result, so each caller blocks until it completes.
 * Extract-method requests go to an ExtractMethodService that calls back into this instance for
 * documents and workspace options.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Services.ErrorNotification;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.LanguageServices;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.VisualStudio14.Roslyn
{
	/// <summary>
	/// MEF creates one shared instance for this interface. Property imports are set after
	/// construction, so Workspace, Adapter and OpenTextViews are still null inside the constructor.
	/// </summary>
	[Export(typeof(IRoslynServicesVSSpecific))]
	[PartCreationPolicy(CreationPolicy.Shared)]
    public class RoslynServicesPostVS14 : IRoslynServicesVSSpecific
	{
		private readonly ExtractMethodService _extractMethodService;

		public RoslynServicesPostVS14()
		{
			try
			{
				_extractMethodService = new ExtractMethodService(this);
			}
			catch (Exception e)
			{
				// A construction failure is wrapped as a critical load failure, logged, and then
				// rethrown so the part fails to load.
				var exception = new SolvaVexCriticalLoadFailureException(e);
				ErrorNotificationLogger.LogException(exception);
				throw exception;
			}
		}

		[Import]
	    public VisualStudioWorkspace Workspace { get; set; }
		
		public ExtractMethodResult ExtractMethod(SyntaxNode nodeToExtract)
		{
			return _extractMethodService.ExtractMethod((nodeToExtract));
		}
		
		public Workspace GetVisualStudioWorkspace()
		{
			return Workspace;
		}

		[Import]
		public IVsEditorAdaptersFactoryService Adapter { get; set; }

	    [Import]
	    public IOpenTextViewCollection OpenTextViews { get; set; }
	    
	    public SemanticModel GetSemanticModel(SyntaxTree syntaxTree)
	    {
			// The exact tree is matched first. The path fallback may return a document whose
			// current tree is not the one passed in.
			var document = Workspace.CurrentSolution.GetDocument(syntaxTree) ?? GetDocument(syntaxTree.FilePath);

		    if (document == null)
		    {
			    return null;
		    }

		    return document.GetSemanticModelAsync().Result;
	    }

	    public SemanticModel GetSemanticModel(string forPath)
	    {
		    var document = GetDocument(forPath);
		    if (document == null)
		    {
			    return null;
		    }

		    return document.GetSemanticModelAsync().Result;
	    }

	    public SyntaxTree ParseCodeFromFile(string fullPath)
	    {
		    var documentFile = GetDocument(fullPath);
		    if (documentFile == null)
		    {
			    return null;
		    }
		    return documentFile.GetSyntaxTreeAsync().Result;
	    }

	    public SyntaxTree ParseCodeFromView(IVsTextView view)
	    {
		    IVsTextLines lines;
		    view.GetBuffer(out lines);

		    // Only the first document related to the view's buffer is used; a buffer with no
		    // related document yields null.
		    var document = Adapter.GetDocumentBuffer(lines).GetRelatedDocuments().FirstOrDefault();
		    if (document == null)
		    {
			    return null;
		    }
		    return document.GetSyntaxTreeAsync().Result;
	    }

	    public ITypeSymbol GetTypeSymbolByMetadataName(string metadataName)
	    {
			var type = FindTypeByMetadataName(metadataName);
			if (type != null)
			{
				return type;
			}

			return TryFindInnerClassByMetadataName(metadataName);
		}

	    private ITypeSymbol TryFindInnerClassByMetadataName(string metadataName)
	    {
		    // The loop walks dot positions from the right. It counts how many trailing dots to
		    // turn into '+' before a prefix resolves as a type. For "Ns.Outer.Mid.Inner", indices
		    // 12, 8 and 2 give prefixes "Ns.Outer.Mid" (missing, count 2) and "Ns.Outer" (found).
		    // Two dots are replaced, giving "Ns.Outer+Mid+Inner". If no prefix resolves, every dot
		    // is replaced.
		    var dotIndices = metadataName.IndicesOf(".", true).OrderByDescending(i => i);
		    int numberOfDotsToReplace = 1;
		    foreach (var potentialType in dotIndices.Select(i => metadataName.Substring(0, i)))
		    {
			    if (FindTypeByMetadataName(potentialType) != null)
			    {
				    break;
			    }
			    numberOfDotsToReplace++;
		    }

		    var innerClassAttempt = new System.Text.StringBuilder(metadataName);
		    foreach (var indexToPlus in dotIndices.Take(numberOfDotsToReplace))
		    {
			    innerClassAttempt[indexToPlus] = '+';
		    }

		    return FindTypeByMetadataName(innerClassAttempt.ToString());
	    }

	    private INamedTypeSymbol FindTypeByMetadataName(string metadataName)
	    {
		    // Each project is compiled in turn, blocking, and the first project whose compilation
		    // knows the name wins. Null compilations are skipped.
		    return Workspace.CurrentSolution.Projects.Select(p => p.GetCompilationAsync().Result)
				.Where(compilation => compilation != null)
				.Select(compilation => compilation.GetTypeByMetadataName(metadataName))
				.Where(type => type != null)
				.FirstOrDefault();
	    }

	    public bool SupportsVisualStudioVersion(Version version)
	    {
		    return version.Major >= 14;
	    }

	    [CanBeNull]
	    public Document GetDocument(string forPath)
	    {
		    if (Workspace.CurrentSolution != null)
		    {
			    // Only the first document registered for the path is used, even if several
			    // projects link the same file.
			    var documentId = Workspace.CurrentSolution.GetDocumentIdsWithFilePath(forPath).FirstOrDefault();
			    if (documentId != null)
			    {
				    return Workspace.CurrentSolution.GetDocument(documentId);
			    }
		    }

		    // This falls back to the open text view registered for the path, which covers files
		    // the solution does not list.
		    var textView = OpenTextViews[forPath];
		    if (textView?.TextBuffer != null)
		    {
				return textView.TextBuffer.GetRelatedDocuments().FirstOrDefault();
			}

		    return null;
	    }
	}
}
