/*
 * Declares the contract for the parts of the language service that depend on the Roslyn version.
 * One implementation hands the add-in its syntax walkers, rewriters and helpers. Members named
 * Create take per-call inputs such as a cancellation token and a semantic model. Members named
 * GetOrCreate take no inputs, or only shared services.
 */
using DebuggerShared.Helpers.Simplify;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using EnvDTE90a;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using System.Threading;

namespace DebuggerShared.Services
{
    /// <summary>
    /// configuration interface for all Roslyn code dependent versions
    /// </summary>
    //ReSharper disable once InconsistentNaming
    internal interface ILanguageServiceVersionSpecific : ILanguageService
    {
        /// <summary>
        /// Has the same parameter list as the Simplify variant below, so a caller can switch
        /// between them with the same arguments. The token is passed first so that a long tree walk
        /// can be stopped.
        /// </summary>
        FindExpressionValuesVisitor CreateHudPrecognitionFindExpressionValuesVisitor(CancellationToken cancellationToken,
            SemanticModel semanticModel, Debugger4 debugger, ExpressionValueBinder binder,
            IInvocationResultObtainer invocationResultObtainer, SideEffectAnalyzer sideEffectAnalyzer);
        FindExpressionValuesVisitor CreateSimplifyFindExpressionValuesVisitor(CancellationToken cancellationToken,
            SemanticModel semanticModel, Debugger4 debugger, ExpressionValueBinder binder,
            IInvocationResultObtainer invocationResultObtainer, SideEffectAnalyzer sideEffectAnalyzer);
        /// <summary>
        /// Returns a fully qualified type. It is built from an expression evaluator and the Roslyn
        /// services rather than from a semantic model.
        /// </summary>
        DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition.BranchingPrecognitionAnalyzer
            GetOrCreateBranchingPrecognitionAnalyzer(
                Hud.Implementation.Precognition.PrecognitionExpressionEvaluator precognitionExpressionEvaluator,
                IRoslynServices roslyn);
        /// <summary>
        /// Takes no arguments, so the returned utilities cannot depend on any one document's model.
        /// </summary>
        RoslynSyntaxUtilsBase GetOrCreateRoslynSyntaxUtils();
        SimplifySanitizer GetOrCreateSimplifySanitizer();
        /// <summary>
        /// Receives only the semantic model. Any tree it rewrites should belong to that model's
        /// compilation.
        /// </summary>
        Extension_Methods.Helpers.Simplify.IPreFevvRewriter CreatePreFindExpressionValuesVisitorRewriter(SemanticModel model);
    }
}
