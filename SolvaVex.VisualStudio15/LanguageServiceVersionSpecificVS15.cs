/*
 * Supplies the Visual Studio 15 variants of the language-analysis helpers used by expression
 * prediction and simplification. Expression-value visitors and the pre-visitor rewriter are
 * created anew on each call, while the branching analyzer, Roslyn syntax utilities and simplify
 * sanitizer are created once and cached in fields. Callers must therefore treat the cached helpers
 * as shared across all uses of this service.
 */
using System.Threading;
using DebuggerShared.Hud.Implementation.Precognition;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Helpers.Simplify;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using EnvDTE90a;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common;
using SolvaVex.VisualStudio15.Roslyn;
using SolvaVex.VisualStudio15.Simplify;
using SolvaVex.VisualStudio15.Simplify.Post;
using SolvaVex.VisualStudio15.Simplify.Pre;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Extension_Methods.Helpers.Simplify;

namespace SolvaVex.VisualStudio15
{
    class LanguageServiceVersionSpecificVS15 : ILanguageServiceVersionSpecific
    {
        private BranchingPrecognitionAnalyzer _branchingPrecognitionAnalyzer;
        private RoslynSyntaxUtilsBase _roslynSyntaxUtils;
        private SimplifySanitizer _simplifySanitizer;

        public FindExpressionValuesVisitor CreateHudPrecognitionFindExpressionValuesVisitor(CancellationToken cancellationToken,
            SemanticModel semanticModel,
            Debugger4 debugger,
            ExpressionValueBinder binder,
            IInvocationResultObtainer invocationResultObtainer,
            SideEffectAnalyzer sideEffectAnalyzer)
        {
            // Built fresh per call because each visitor is bound to its own cancellation token and
            // semantic model.
            return new HudPrecognitionFindExpressionValuesVisitorVS15(cancellationToken, semanticModel, debugger, binder,
                invocationResultObtainer,
                sideEffectAnalyzer);
        }

        public FindExpressionValuesVisitor CreateSimplifyFindExpressionValuesVisitor(CancellationToken cancellationToken,
            SemanticModel semanticModel,
            Debugger4 debugger,
            ExpressionValueBinder binder,
            IInvocationResultObtainer invocationResultObtainer,
            SideEffectAnalyzer sideEffectAnalyzer)
        {
            return new SimplifyFindExpressionValuesVisitorVS15(cancellationToken, semanticModel, debugger, binder,
                invocationResultObtainer,
                sideEffectAnalyzer);
        }

        public IPreFevvRewriter CreatePreFindExpressionValuesVisitorRewriter(SemanticModel model)
        {
            // A new rewriter per call, bound to the given semantic model.
            return new CSharp7SyntaxRewriter(model);
        }

        public BranchingPrecognitionAnalyzer GetOrCreateBranchingPrecognitionAnalyzer(
            PrecognitionExpressionEvaluator precognitionExpressionEvaluator, IRoslynServices roslyn)
        {
            // Only the arguments of the first call are used; later calls return the cached
            // analyzer and ignore their arguments.
            return _branchingPrecognitionAnalyzer ??
                   (_branchingPrecognitionAnalyzer = new BranchingPrecognitionAnalyzerVS15(precognitionExpressionEvaluator, roslyn));
        }

        public RoslynSyntaxUtilsBase GetOrCreateRoslynSyntaxUtils()
        {
            // Created once and reused, so its name counters persist between prediction requests.
            return _roslynSyntaxUtils ?? (_roslynSyntaxUtils = new RoslynSyntaxUtilsVS15());
        }

        public  SimplifySanitizer GetOrCreateSimplifySanitizer()
        {
            // Created once and shared by all simplify requests.
            return _simplifySanitizer ?? (_simplifySanitizer = new SimplifySanitizerVS15());
        }
    }
}
