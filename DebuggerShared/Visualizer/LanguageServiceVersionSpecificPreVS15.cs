/*
 * Supplies the version-specific helpers used for expression-value discovery, branching
 * precognition and simplification. The two visitor factories build a new visitor on every call and
 * pass all arguments through unchanged. The branching analyzer, syntax utilities and simplify
 * sanitizer are each created on first request and then reused by this instance. No rewriter is
 * offered to run before the value visitor.
 */
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using DebuggerShared.Hud.Implementation.Precognition;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Services;
using EnvDTE90a;
using DebuggerShared.Helpers.Simplify;
using SolvaVex.Infrastructure.Common;
using DebuggerShared.Roslyn;
using SimplifySanitizer = DebuggerShared.Visualizer.StatementsVisualization.Model.SimplifySanitizer;
namespace DebuggerShared.Visualizer
{
    class LanguageServiceVersionSpecificPreVS15 : ILanguageServiceVersionSpecific
    {
        public FindExpressionValuesVisitor CreateHudPrecognitionFindExpressionValuesVisitor([NotNull] System.Threading.CancellationToken cancellationToken,
                [NotNull] SemanticModel semanticModel,
                [NotNull] Debugger4 debugger,
                [NotNull] ExpressionValueBinder binder,
                [NotNull] IInvocationResultObtainer invocationResultObtainer, SideEffectAnalyzer sideEffectAnalyzer)
        {
            return new HudPrecognitionFindExpressionValuesVisitor(cancellationToken, semanticModel, debugger, binder,
                invocationResultObtainer, sideEffectAnalyzer);
        }

        public FindExpressionValuesVisitor CreateSimplifyFindExpressionValuesVisitor([NotNull] System.Threading.CancellationToken cancellationToken,
                [NotNull] SemanticModel semanticModel,
                [NotNull] Debugger4 debugger,
                [NotNull] ExpressionValueBinder binder,
                [NotNull] IInvocationResultObtainer invocationResultObtainer, SideEffectAnalyzer sideEffectAnalyzer)
        {
            return new SimplifyFindExpressionValuesVisitor(cancellationToken, semanticModel, debugger, binder,
                invocationResultObtainer, sideEffectAnalyzer);
        }

        private BranchingPrecognitionAnalyzer _branchingPrecognitionAnalyzer;
        /// <summary>
        /// Only the arguments of the first call are used; later calls return the same analyzer and
        /// ignore the evaluator and roslyn they pass.
        /// </summary>
        public BranchingPrecognitionAnalyzer GetOrCreateBranchingPrecognitionAnalyzer(PrecognitionExpressionEvaluator precognitionExpressionEvaluator, IRoslynServices roslyn)
        {
            return _branchingPrecognitionAnalyzer ?? (
                _branchingPrecognitionAnalyzer = new BranchingPrecognitionAnalyzer(
                    precognitionExpressionEvaluator, roslyn));
        }

        /// <summary>
        /// Always null, so callers must handle the absence of a pre-visitor rewriter.
        /// </summary>
        public Extension_Methods.Helpers.Simplify.IPreFevvRewriter CreatePreFindExpressionValuesVisitorRewriter(SemanticModel model)
        {
            return null;
        }

        private RoslynSyntaxUtilsBase _roslynSyntaxUtils;
        public RoslynSyntaxUtilsBase GetOrCreateRoslynSyntaxUtils()
        {
            // Created on first use and then shared by every later caller of this instance.
            return _roslynSyntaxUtils ?? (_roslynSyntaxUtils = new RoslynSyntaxUtilsBase());
        }

        private SimplifySanitizer _simplifySanitizer;
        public SimplifySanitizer GetOrCreateSimplifySanitizer()
        {
            // Same lazy single-instance pattern as the syntax utilities.
            return _simplifySanitizer ?? (_simplifySanitizer = new SimplifySanitizer());
        }
    }
}
