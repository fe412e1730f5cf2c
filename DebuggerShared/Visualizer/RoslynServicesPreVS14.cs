/*
 * Supplies Roslyn syntax trees and semantic models for Visual Studio major versions 12 and below,
 * and reports the newer services as unavailable. Syntax trees come from AbstractSyntaxTreeCache. A
 * semantic model is built by adding the tree to the compilation from CompilationCreator, plus
 * generated trees for the other parts of its partial classes. Up to two models are kept in an LRU
 * cache keyed by tree instance, and that cache is emptied whenever the compilations change.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers.Caching;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Visualizer
{
    [Export(typeof(IRoslynServicesVSSpecific))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RoslynServicesPreVS14 : IRoslynServicesVSSpecific
    {
        private readonly AbstractSyntaxTreeCache _astCache;
        private readonly CompilationCreator _compilationCreator;
        /// <summary>
        /// SyntaxTree uses reference equality, so a reparse of the same file produces a new key
        /// that misses this cache.
        /// </summary>
        private readonly LRUCache<SyntaxTree, SemanticModel> _semanticModelCache;

        [ImportingConstructor]
        public RoslynServicesPreVS14(CompilationCreator compilationCreator,
            AbstractSyntaxTreeCache astCache)
        {
            try
            {
                _compilationCreator = compilationCreator;
                // Models built on an outdated compilation are dropped once the compilations
                // change.
                _compilationCreator.CompilationsChanged += OnCompilationsChanged;
                _astCache = astCache;
                _semanticModelCache = new LRUCache<SyntaxTree, SemanticModel>(2);
            }
            catch (Exception ex)
            {
                // Any construction failure is wrapped as a critical load failure, logged, and
                // rethrown, so the part does not compose.
                var solvaVexException = new SolvaVexCriticalLoadFailureException(ex);
                ErrorNotificationLogger.LogException(solvaVexException);
                throw solvaVexException;
            }
        }

        private void OnCompilationsChanged(object sender, EventArgs e)
        {
            _semanticModelCache.Clear();
        }

        public SemanticModel GetSemanticModel(SyntaxTree syntaxTree)
        {
            if (syntaxTree == null)
            {
                return null;
            }

            SemanticModel semanticModel;
            if (_semanticModelCache.TryGetValue(syntaxTree, out semanticModel))
            {
                return semanticModel;
            }

            semanticModel = GetSemanticModelInternal(syntaxTree);

            // A null model, from a file with no compilation, is not cached, so the next call tries
            // again.
            if (semanticModel != null)
            {
                _semanticModelCache[syntaxTree] = semanticModel;
            }

            return semanticModel;
        }

        private SemanticModel GetSemanticModelInternal(SyntaxTree syntaxTree)
        {
            var filePath = syntaxTree.FilePath;
            // The compilation is looked up by the tree's FilePath; null means no model can be
            // produced.
            var compilation = _compilationCreator.GetOrCreateCompilation(filePath);

            if (compilation == null)
            {
                return null;
            }

            // Roslyn only gives a semantic model for a tree that belongs to the compilation.
            compilation = compilation.AddSyntaxTrees(syntaxTree);

            compilation = AddPartialClassesMissingSyntaxTrees(syntaxTree, compilation);

            // ignoreAccessibility lets lookups see members whatever their accessibility.
            return compilation.GetSemanticModel(syntaxTree, ignoreAccessibility: true);
        }

        /// <summary>
        /// For each partial class in the tree, adds a tree generated from the compiled type of the
        /// same name, using a predicate that checks each symbol against the same-named symbols
        /// declared in this tree.
        /// </summary>
        private static Compilation AddPartialClassesMissingSyntaxTrees(SyntaxTree syntaxTree, Compilation compilation)
        {
            var classes = syntaxTree.GetRoot().DescendantNodes().OfType<ClassDeclarationSyntax>();
            foreach (var classDeclaration in classes.Where(c => c.Modifiers.Any(t => t.Kind() == SyntaxKind.PartialKeyword)))
            {
                var diskType = compilation.GetTypeByMetadataName(classDeclaration.GetFullyQualifiedName());
                // Rebuilt on each pass from the current compilation, which grows by one generated
                // tree per partial class.
                var existingSemanticModel = compilation.GetSemanticModel(syntaxTree, ignoreAccessibility: true);
                // Collects the symbols declared in this tree, grouped by name, for matching
                // against the compiled type's members.
                var allExistingSymbols = existingSemanticModel.SyntaxTree.GetRoot().DescendantNodes().Where(
                    n => n is MemberDeclarationSyntax || (n is VariableDeclaratorSyntax && (n.Parent is FieldDeclarationSyntax || n.Parent is EventDeclarationSyntax)))
                    .Select(s => existingSemanticModel.GetDeclaredSymbol(s))
                    .WhereNotNull()
                    .ToLookup(s => s.Name, s => s);

                Func<ISymbol, bool> appearsInListInSyntaxTreeIfExists = s => s.AppearsInList(allExistingSymbols[s.Name]);
                var metadataOnlyClassSyntaxTree = diskType.CreateMetadataOnlySyntaxTree(appearsInListInSyntaxTreeIfExists);
                compilation = compilation.AddSyntaxTrees(metadataOnlyClassSyntaxTree);
            }
            return compilation;
        }


        public SyntaxTree ParseCodeFromFile(string fullPath)
        {
            return _astCache.ParseCodeFile(fullPath);
        }

        public SyntaxTree ParseCodeFromView(IVsTextView view)
        {
            return _astCache.ParseCodeFromView(view);
        }

        public ITypeSymbol GetTypeSymbolByMetadataName(string metadataName)
        {
            return null;
        }

        public ExtractMethodResult ExtractMethod(SyntaxNode nodeToExtract)
        {
            throw new NotSupportedException("ExtractMethod is not available in VS2013 and lower.");
        }

        public Workspace GetVisualStudioWorkspace()
        {
            throw new NotSupportedException("GetVisualStudioWorkspace is not available in VS2013 and lower.");
        }

        public bool SupportsVisualStudioVersion(Version version)
        {
            // VS2013 and below support. VS2015 doesn't have this service
            return version.Major <= 12;
        }

        /// <summary>
        /// Goes through ParseCodeFile, so an open editor buffer is preferred over disk, and a
        /// missing file gives a null tree and hence a null model.
        /// </summary>
        public SemanticModel GetSemanticModel(string forPath)
        {
            var syntaxTree = _astCache.ParseCodeFile(forPath);
            return GetSemanticModel(syntaxTree);
        }
    }
}
