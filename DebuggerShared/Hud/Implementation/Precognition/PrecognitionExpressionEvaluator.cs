/*
 * Drives predictive evaluation of the statement the debugger will execute next. RequestEvaluation
 * takes the current parse data, rejects unsupported statements, may rewrite the tree, and creates
 * an expression values obtainer for the statement's variables. When that obtainer reports values,
 * the statement is evaluated on a background task, and ExpressionEvaluationDone is raised. The
 * invocation obtainer used either lets calls run with side effects or guards against them. Break
 * state changes, entering run or design mode, and edits to the evaluated file all reset state
 * through Cleanup, which raises ExpressionEvaluationCleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.StatementsVisualization;
using EnvDTE;
using EnvDTE90a;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebugController = SafeDebuggerShared.Visualizer.Controller.DebugController;
using ExpressionValueBinder = DebuggerShared.Helpers.Simplify.ExpressionValueBinder;
using FindExpressionValuesVisitor = DebuggerShared.Helpers.Simplify.FindExpressionValuesVisitor;
using IInvocationResultObtainer = DebuggerShared.Helpers.Simplify.IInvocationResultObtainer;
using IPreFevvRewriter = DebuggerShared.Extension_Methods.Helpers.Simplify.IPreFevvRewriter;
using SolvaVex.Infrastructure.Common.Services;
using SideEffectAnalysisOptions = DebuggerShared.Roslyn.SideEffectAnalysisOptions;
using SideEffectAnalyzer = DebuggerShared.Roslyn.SideEffectAnalyzer;

namespace DebuggerShared.Hud.Implementation.Precognition {
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class PrecognitionExpressionEvaluator {
        private readonly DebugController _debugController;
        private readonly ExpressionValuesObtainerFactory _expressionValuesObtainerFactory;
        private readonly SimplifyStatementFinder _simplifyStatementFinder;
        private readonly SideEffectAnalyzer _sideEffectAnalyzer;

        /// <summary>
        /// Set at the start of a request and reset only by Cleanup. Repeated RequestEvaluation
        /// calls do nothing until the state is cleared, even when the earlier request returned
        /// early without starting a calculation.
        /// </summary>
        private bool _calculating;
        /// <summary>
        /// Only RequestSideAffectingEvaluation sets this and only Cleanup clears it. When set,
        /// invocations are answered by the oblivious obtainer instead of the side-effect-free one.
        /// </summary>
        private bool _evaluateWithSideEffects;
        /// <summary>
        /// The possibly rewritten statement that is actually evaluated, while _originalExpression
        /// keeps the untouched statement for the value binder.
        /// </summary>
        private SyntaxNode _expression;
        private SyntaxNode _originalExpression;
        /// <summary>
        /// Belongs to _expression's tree, which may differ from the debugger's model when a rewrite
        /// happened.
        /// </summary>
        private SemanticModel _semanticModel;
        private ExpressionValuesObtainer _expressionValuesObtainer;
        private readonly UserPermissionRequiredMethodRepository _userPermissionRequiredMethodRepository;
        private readonly ILanguageServiceFactory _factory;
        private readonly ILanguageServiceVersionSpecific _languageService;
        private IPreFevvRewriter _preFevvRewriter;

        [ImportingConstructor]
        public PrecognitionExpressionEvaluator(DebugController debugController, BufferChangedListener bufferChangedListener, ExpressionValuesObtainerFactory expressionValuesObtainerFactory, SimplifyStatementFinder simplifyStatementFinder, SideEffectAnalyzer sideEffectAnalyzer, UserPermissionRequiredMethodRepository userPermissionRequiredMethodRepository, ILanguageServiceFactory factory) {
            try {
                _sideEffectAnalyzer = sideEffectAnalyzer;
                _userPermissionRequiredMethodRepository = userPermissionRequiredMethodRepository;
                _factory = factory;
                _languageService = (ILanguageServiceVersionSpecific)_factory.GetOrCreate();
                _simplifyStatementFinder = simplifyStatementFinder;
                _debugController = debugController;
                _expressionValuesObtainerFactory = expressionValuesObtainerFactory;
                // Each of these debugger transitions discards the current prediction and releases
                // the values obtainer.
                _debugController.BreakStateChanged += (s, args) => Cleanup();
                _debugController.EnterRunMode += (s, args) => Cleanup();
                _debugController.EnterDesignMode += (s, args) => Cleanup();
                // Text edits clear state only when they touch the evaluated file; see
                // CleanupIfSameFile.
                bufferChangedListener.BufferChanged += CleanupIfSameFile;
                
            } catch (Exception e) {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public event EventHandler<ExpressionEvaluationDoneEventArgs> ExpressionEvaluationDone;
        public event EventHandler<EventArgs> ExpressionEvaluationCleared;

        public void RequestEvaluation() {
            if (!_calculating) {
                _calculating = true;
                // On this and the following early returns, _calculating stays true, so nothing is
                // retried until a cleanup.
                DebuggerBreakParseData data = _debugController.GetUpdatedParseData();
                if (data == null)
                    return;
                SemanticModel semanticModel = data.SemanticModel;
                SyntaxNode nextStatementToExecute = data.NextStatementToExecute;
                if (semanticModel == null || nextStatementToExecute == null)
                    return;

                nextStatementToExecute.AncestorsAndSelf().FirstOrDefault(node => node is SwitchStatementSyntax);
                var precognitionStatementChecker = new PrecognitionStatementChecker(semanticModel);

                string message;
                // The statement checker vetoes statements of the kinds it tests for; the message
                // it returns is not used here.
                if (!precognitionStatementChecker.IsSupported(nextStatementToExecute, out message))
                    return;

                // This only prepares the obtainer, and the evaluation itself starts when its
                // values arrive.
                StartCalculation(nextStatementToExecute, semanticModel);
            }
        }

        public void RequestSideAffectingEvaluation() {
            // Cleanup resets _evaluateWithSideEffects, so the flag must be set after it to survive
            // into this request.
            Cleanup();
            _evaluateWithSideEffects = true;
            RequestEvaluation();
        }

        public void RequestReEvaluation() {
            // Cleanup clears _calculating first, without which RequestEvaluation would ignore the
            // call.
            Cleanup();
            RequestEvaluation();
        }

        void Cleanup() {
            _calculating = false;
            _evaluateWithSideEffects = false;
            _expression = null;
            _semanticModel = null;
            if (_expressionValuesObtainer != null)
            {
                // Unsubscribing before disposal keeps the discarded obtainer from triggering
                // OnExpressionValuesObtained.
                _expressionValuesObtainer.ExpressionValuesObtained -= OnExpressionValuesObtained;
                _expressionValuesObtainer.Dispose();
                _expressionValuesObtainer = null;
            }
            // Raised on every cleanup, so analyzers drop their cached results.
            ExpressionEvaluationCleared.Raise(this, EventArgs.Empty);
        }

        private void CleanupIfSameFile(object sender, BufferEventArgs e) {
            // With nothing under evaluation, any buffer change clears state; otherwise only a
            // change to the evaluated file does.
            if (_expression == null) {
                Cleanup();
                return;
            }
            if (e.FilePath.IsSameFileName(_expression.SyntaxTree.FilePath)) {
                Cleanup();
            }
        }

        void OnExpressionValuesObtained(object sender, ExpressionValuesObtainedArgs e) {
            var token = e.CancellationToken;
            var dte = (Debugger4) VisualStudioServices.Dte.Debugger;
            IInvocationResultObtainer invocationResultObtainer;
            // The oblivious obtainer lets invocations run as they are; the side-effect-free one
            // analyzes each call and substitutes values once side effects are found.
            if (_evaluateWithSideEffects) {
                invocationResultObtainer = new ObliviousInvocationResultObtainer(dte);
            } else {
                invocationResultObtainer = new SideEffectFreeInvocationResultObtainer(dte, _sideEffectAnalyzer, _userPermissionRequiredMethodRepository,_languageService);
            }
            // The chosen obtainer is wrapped with the current dispatcher and the cancellation
            // token carried by the values notification.
            var asyncInvocationResultObtainer = new AsyncInvocationResultObtainer(System.Windows.Threading.Dispatcher.CurrentDispatcher, token, invocationResultObtainer);
            // The binder maps values found on the evaluated tree back to the original statement,
            // starting from the obtained expression values.
            var expressionValueBinder = new ExpressionValueBinder(_originalExpression, e.ExpressionWithValues, new List<ExpressionWithValue>(), _preFevvRewriter);
            FindExpressionValuesVisitor fevv = _languageService.CreateHudPrecognitionFindExpressionValuesVisitor(token, _semanticModel, dte, expressionValueBinder, asyncInvocationResultObtainer, _sideEffectAnalyzer);
            // The visitor runs on a thread-pool task, and its continuation runs on the
            // synchronization context current in this handler, so ExpressionEvaluationDone is
            // raised there. With NotOnCanceled, a cancelled token or task skips the event
            // entirely.
            Task.Run(() => fevv.FindValues(_expression), token).ContinueWith(t => {
                // Success needs a completed, non-faulted task whose visitor result reports
                // success. A faulted task raises the event with a null result.
                var result = t.IsCompleted && !t.IsFaulted && !t.IsCanceled && t.Result.Succeeded;
                ExpressionEvaluationDone.Raise(this, new ExpressionEvaluationDoneEventArgs(result, _semanticModel, t.IsFaulted || t.IsCanceled ? null : t.Result));
            }, token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.FromCurrentSynchronizationContext());
        }

        void StartCalculation(SyntaxNode nextStatementToExecute, SemanticModel semanticModel) {
            // Kept before rewriting, so values can be bound back to the statement the user sees.
            _originalExpression = nextStatementToExecute;
            // Detect pre evvs:
            _preFevvRewriter = _languageService.CreatePreFindExpressionValuesVisitorRewriter(semanticModel);

            // The rewrite may return a new node and semantic model. Evaluation uses the rewritten
            // pair, while variable discovery below still uses the original statement and model.
            Tuple<SyntaxNode, SemanticModel> semanticModelTuple = SimplifyVisualizationController.RewriteTreeIfNeccessary(nextStatementToExecute, semanticModel, _preFevvRewriter);
            _expression = semanticModelTuple.Item1;
            _semanticModel = semanticModelTuple.Item2; // can be rewrote if new nodes were found.

            _expressionValuesObtainer?.Dispose();
            // The obtainer is created for the file of the evaluated tree and the variables the
            // original statement uses. Auto-properties are not treated as side effects in this
            // variable analysis.
            _expressionValuesObtainer = _expressionValuesObtainerFactory.Create(_semanticModel.SyntaxTree.FilePath, _simplifyStatementFinder.GetVariablesUsedInStatement(nextStatementToExecute, semanticModel, new SideEffectAnalysisOptions() { ConsiderAutoPropertiesAsSideEffects = false}));
            // Nothing is evaluated until this obtainer raises ExpressionValuesObtained.
            _expressionValuesObtainer.ExpressionValuesObtained += OnExpressionValuesObtained;
        }
    }
}
