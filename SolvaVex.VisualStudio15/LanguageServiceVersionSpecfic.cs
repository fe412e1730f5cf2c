/*
 * Supplies the Visual Studio 15 variants of the language-specific services. The MEF-exported
 * factory accepts major versions 15 and 16 and builds a single LanguageServiceVersionSpecific15 on
 * first request. That service creates VS15 rewriters, visitors, analyzers, syntax utilities and
 * sanitizers, passing through the semantic model and other inputs it receives. Syntax utilities,
 * the sanitizer and the analyzer from the overload taking roslyn are cached after first creation.
 * The other factory methods return a new object on every call.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Roslyn;
using DebuggerShared.Roslyn.SyntaxRewriters;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.Predict;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Roslyn;
using SolvaVex.StatementVisualization;
using SolvaVex.StatementVisualization.CSharp7;
using SolvaVex.VisualStudio15.Roslyn;
using SolvaVex.VisualStudio15.Simplify.Pre;

namespace SolvaVex.VisualStudio15
{

    /// <summary>
    /// Shared creation policy gives one factory instance per MEF container, so _service is reused
    /// across callers.
    /// </summary>
    [Export(typeof(ILanguageServiceVersionSpecificFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class LanguageServiceVersionFactory : ILanguageServiceVersionSpecificFactory
    {
        private readonly IRoslynServices _roslyn;
        private readonly CompleteExpressionViewModelRepository _repository;
        private LanguageServiceVersionSpecific15 _service;

        [ImportingConstructor]
        public LanguageServiceVersionFactory(IRoslynServices roslyn, CompleteExpressionViewModelRepository repository)
        {
            // Exceptions are logged without showing UI rather than rethrown, so the export can
            // still be composed.
            try
            {
            _repository = repository;
            this._roslyn = roslyn;
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public bool SupportsVersion(System.Version visualStudioVersion)
        {
            // Version 15.9 and 16.0 return true, while 14.0 and 17.0 return false; only the major
            // number is checked.
            return visualStudioVersion.Major == 15 || visualStudioVersion.Major == 16;
        }

        public ILanguageService GetOrCreate()
        {
            // The first call creates the service and later calls return the same instance.
            return _service ?? (_service = new LanguageServiceVersionSpecific15(this._roslyn, _repository));
        }
    }

    internal class LanguageServiceVersionSpecific15 : ILanguageServiceVersionSpecific
    {
        private RoslynSyntaxUtilsBase _roslynSyntaxUtils;
        private SimplifySanitizer _simplifySanitizer;
        private readonly IRoslynServices _roslyn;
        private readonly CompleteExpressionViewModelRepository _repository;
        /// <summary>
        /// Cache used only by the overload that takes roslyn.
        /// </summary>
        private DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition.BranchingPrecognitionAnalyzer _branchingPrecognitionAnalyzer;

        public LanguageServiceVersionSpecific15(IRoslynServices roslyn, CompleteExpressionViewModelRepository repository)
        {
            this._roslyn = roslyn;
            this._repository = repository;
        }

        #region Implementation of ILanguageServiceVersionSpecific

        public BranchingPrecognitionAnalyzer GetOrCreateBranchingPrecognitionAnalyzer()
        {
            // Builds a new analyzer on every call, using the roslyn services given to the
            // constructor; nothing is cached here.
            return new BranchingPrecognitionAnalyzerVS15(_roslyn, _repository);
        }

        public IPredictionRewriter CreateCsharp7Rewriter(SemanticModel model)
        {
            return new CSharp7SyntaxRewriter(model);
        }

        public SimplifyFindExpressionValuesVisitor CreateSimplifyFindExpressionValuesVisitor(System.Threading.CancellationToken cancellationToken, SemanticModel semanticModel, ExpressionValueBinder binder, IInvocationResultObtainer invocationResultObtainer, IRoslynTypeAnalyzer roslynTypeAnalyzer)
        {
            // New visitor per call, given the caller's cancellation token and binder.
            return new SimplifyFindExpressionValuesVisitorVS15(cancellationToken, semanticModel, binder, invocationResultObtainer, roslynTypeAnalyzer);
        }

        public InstrumentingRewriter CreateInstrumentingRewriter(SemanticModel semanticModel, int predictionBeginSpan, int predictionEndSpan, System.Collections.Generic.IEnumerable<InvocationExpressionSyntax> invocationsToExecute, IRoslynServices roslynServices, NodeMap nodeMap)
        {
            // New rewriter per call, because each one is tied to its semantic model and prediction
            // span.
            return new InstrumentingRewriterVS15(semanticModel, predictionBeginSpan, predictionEndSpan, invocationsToExecute, roslynServices, nodeMap);
        }

        public AddSuffixToLocalsAndParametersRewriter CreateAddSuffixToLocalsAndParametersRewriter(SemanticModel semanticModel, string suffix)
        {
            // New rewriter per call for the given model and starting suffix.
            return new AddSuffixToLocalsAndParametersRewriterVS15(semanticModel, suffix);
        }
        public BranchingPrecognitionAnalyzer GetOrCreateBranchingPrecognitionAnalyzer(IRoslynServices roslyn)
        {
            // Whatever roslyn the first call passes is kept; later arguments are ignored once the
            // analyzer is cached.
            return _branchingPrecognitionAnalyzer ?? (_branchingPrecognitionAnalyzer = new BranchingPrecognitionAnalyzerVS15(roslyn, _repository));
        }

        public RoslynSyntaxUtilsBase GetOrCreateRoslynSyntaxUtils()
        {
            // Created on first use and reused afterwards.
            return _roslynSyntaxUtils ?? (_roslynSyntaxUtils = new RoslynSyntaxUtilsVS15());
        }

        public SimplifySanitizer GetOrCreateSimplifySanitizer()
        {
            // Created on first use and reused afterwards.
            return _simplifySanitizer ?? (_simplifySanitizer = new SimplifySanitizerVS15());
        }

        #endregion
    }
}
