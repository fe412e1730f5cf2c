using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DebuggerShared.Extension_Methods.Helpers.Simplify;
using DebuggerShared.Helpers;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.StatementsVisualization.Diagnostics;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using DebuggerShared.Visualizer.StatementsVisualization.Utils;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using ProfilingServerShared;
using SafeDebuggerShared.Helpers;
using SafeDebuggerShared.Visualizer.Controller;
#if INTEGRATION
using ClrPrivateHelpers;
#else
using System.ComponentModel.Composition;
using DebuggerShared.Package;
#endif

namespace DebuggerShared.Visualizer.StatementsVisualization
{
    public class ValuesObtainedEventArgs : EventArgs
    {
        public ValuesObtainedEventArgs(StatementVisualizationResult result)
        {
            Result = result;
        }

        public StatementVisualizationResult Result { get; private set; }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SimplifyVisualizationController : IVisualizationController
    {
        private static bool _debuggerSteppedOver;
        private readonly DebugController _debugController;
        private readonly ExpressionEvaluationCache _expressionEvaluationCache;

        private readonly StepperFactory _stepperFactory;

        private readonly SimplifyStatementFinder _simplifyStatementFinder;

        private readonly ConflictingDebuggerOptionsManager _conflictingDebuggerOptionsManager;
        private readonly PostCompleteExpressionFactory _factory;
        private readonly CompleteExpressionViewModelRepository _repository;
        private readonly SimplifyStatementTracer _tracer;
        private DebuggerBreakParseData _parseData;
        private Dictionary<ExpressionSyntax, Task<IDataValue>> _expressionEvaluations = new Dictionary<ExpressionSyntax, Task<IDataValue>>();
        private readonly SideEffectAnalyzer _sideEffectAnalyzer;
        private readonly DebuggerStateCancellationTokenSource _cancellationTokenSource;
        private readonly ILanguageServiceFactory _languageServiceFactory;

        static SimplifyVisualizationController()
        {
            //HACK: Prevents static initialization failure on AppVeyor.
            new Wpf.Controls.SplitButton();
            new System.Windows.Controls.Button();
        }

        [ImportingConstructor]
        public SimplifyVisualizationController(DebugController debugController,
            IVsProperties vsProperties,
            IThemingManager themeManager,
            ExpressionEvaluationCache expressionEvaluationCache,
            StepperFactory stepperFactory,
            SimplifyStatementFinder simplifyStatementFinder,
            ConflictingDebuggerOptionsManager conflictingDebuggerOptionsManager,
            DebuggerStateCancellationTokenSource cancellationTokenSource,
            SideEffectAnalyzer sideEffectAnalyzer,
            PostCompleteExpressionFactory factory,
            CompleteExpressionViewModelRepository repository,
            ILanguageServiceFactory languageServiceFactory)
        {
            try
            {
                _sideEffectAnalyzer = sideEffectAnalyzer;
                _factory = factory;
                _languageServiceFactory = languageServiceFactory;
                _repository = repository;
                _debugController = debugController;
                _expressionEvaluationCache = expressionEvaluationCache;
                _stepperFactory = stepperFactory;
                _simplifyStatementFinder = simplifyStatementFinder;
                _conflictingDebuggerOptionsManager = conflictingDebuggerOptionsManager;

                _tracer = new SimplifyStatementTracer(_debugController, vsProperties);

                _cancellationTokenSource = cancellationTokenSource;

                var stepOverEventsSubscription = VisualStudioEvents.GetCommandEventsSubscription(Consts.CmdStepOver);
                stepOverEventsSubscription.BeforeCommandExecuted += OnBeforeStepOver;

                _expressionEvaluationCache.ExpressionValuesInvalidated += OnExpressionValuesInvalidated;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        private void OnBeforeStepOver(object sender, BeforeCommandExecutionEventArg e)
        {
            if (!SafeDebuggerShared.Helpers.License.LicenseAndTrialData.Instance.IsExpired &&
                VisualStudioServices.DteDebugger.CurrentMode == dbgDebugMode.dbgBreakMode &&
                _debugController.CanSimplifyAndForesee())
            {
                try
                {
                    VisualizeNextStatement();
                }
                catch (Exception ex)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error on Step Over", ex);
                }
                finally
                {
                    // Prevent the real step over
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// This method is responsible for analyzing the next statement to execute. It calculates the visualization
        /// steps needed to reach the OUTPUTS of the line and makes OUR step until there. At the beginning visualization
        /// is NOT performed until the OUTPUTS, it is performed on the INPUTS. Once we reach the OUTPUTS we scratch
        /// the INPUTS visualization and perform the FULL visualization, only then we make the REAL step.
        /// </summary>
        private void VisualizeNextStatement()
        {
            try
            {
                if (VisualStudioServices.DteDebugger.CurrentMode == dbgDebugMode.dbgBreakMode)
                {
                    // Ensures we are in break mode
                    // This command makes the debugger actually update LastBreakReason
                    VisualStudioServices.ExecuteCommand(Consts.CmdShowNextStatement);

                    _debuggerSteppedOver = false;

                    DebuggerBreakStateData breakState = _debugController.BreakStateData;
                    if (breakState == null)
                    {
                        return;
                    }

                    var parsedData = _debugController.GetUpdatedParseData();

                    // We may not get a value if there are syntax errors in this file.
                    if ((!_debugController.CurrentStateReachedBySteppingOut) && (parsedData != null) && (parsedData.NextStatementToExecute != null))
                    {
                        var cachedVariableValues = GetVariableValues(parsedData.NextStatementToExecute);
                        StepOverAndDraw(breakState, parsedData, cachedVariableValues);
                    }
                }
            }
            finally
            {
                if (!_debuggerSteppedOver && VisualStudioServices.DteDebugger.CurrentMode == dbgDebugMode.dbgBreakMode)
                {
                    //In case something wrong happened make an actual Step Over
                    VisualStudioServices.DteDebugger.StepOver(true);
                }
            }
        }

        /// <summary>
        /// In order to visualize the when the line is finished we must perform some steps until the OUTPUTS visualization and only if reached the
        /// place we wanted to reach perform the OUTPUTS visualization, and only them make an actual step to reach the next line.
        /// This is done with a Stepper Class which able to perform such steps by itself and after visualization to be executed
        /// asynchronously notifies the completion, only after it making the actual step to move to the next line.
        /// </summary>
        private void StepOverAndDraw(DebuggerBreakStateData previousState, DebuggerBreakParseData previousParseData, ICollection<ExpressionWithValue> cachedVariableValues)
        {
            using (var callsCollector = DebuggerMethodCallCollector.Create(_debugController, previousState))
            {
                callsCollector.StartCollecting();
                var stepper = _stepperFactory.Create();
                stepper.StepOverCompletedSuccessfully += (a, b) =>
                {
                    _debuggerSteppedOver = true;

                    DebuggerBreakStateData newState = _debugController.BreakStateData;
                    if (newState == null || _parseData == null)
                    {
                        return;
                    }

                    // Check that we've actually reached a new state (e.g. on a step over, we're in the same state or step out, we're deeper in the stack, etc.).
                    if (!DebuggerBreakStateData.IsNewStateReachedByCompletingStepOver(previousState, newState, VisualStudioServices.DteDebugger.LastBreakReason, previousParseData.NextStatementToExecute))
                    {
                        return;
                    }

                    var node = previousParseData.NextStatementToExecute;
                    var newNode = _parseData.SyntaxTree.GetRoot().FindNode(node.Span);

                    // Filter out invalid statements
                    if (!SimplifyResultsObtainer.ShouldShowSimplify(newNode) || newNode is SwitchStatementSyntax)
                    {
                        return;
                    }

                    var resultsObtainer = new SimplifyResultsObtainer(_parseData.SemanticModel, newNode, callsCollector, cachedVariableValues,
                        _tracer, _sideEffectAnalyzer, _cancellationTokenSource, _conflictingDebuggerOptionsManager, _languageServiceFactory);

                    string unsupportedReason;
                    resultsObtainer.IsStatementSupported(out unsupportedReason);

                    var vm = _factory.Create(unsupportedReason, resultsObtainer.SyntaxNode);
                    _repository.AddViewModel(vm, previousState.MostNestedStackPointer, StatementDisplayType.Simplify);
                    resultsObtainer.ValuesObtained += (s, args) =>
                    {
                        vm.InitializeData(args.Result, true);
                    };

                    resultsObtainer.ObtainResults();
                };
                stepper.StepOverSynchronous();
            }
        }

        private ICollection<ExpressionWithValue> GetVariableValues(SyntaxNode nextStatementToExecute)
        {
            List<ExpressionWithValue> values = new List<ExpressionWithValue>();
            foreach (var kvp in _expressionEvaluations)
            {
                var task = kvp.Value;
                if (task.Status == TaskStatus.Canceled)
                {
                    throw new InvalidOperationException("Did not expect expression evaluation to be cancelled at this point.");
                }
                IDataValue dataValue;
                if (task.IsCompleted)
                {
                    dataValue = task.Result;
                }
                else
                {
                    // Expression evaluation not completed:
                    // * It is milliseconds away from its completion - so whatever, skip it and don't log.
                    // * It is too slow and in that case we skip it after a decent amount of time, so that the user gets visualization in a reasonable amount of time.

                    // Check if the target of property or field dereference is still needed after modification to allow fallback to simplify.
                    if (nextStatementToExecute.DescendantNodes().Where(n => n.ToString() == kvp.Key.ToString()).All(IsUnneccesaryTargetOfMemberAccessExpression) &&
                        !_tracer.ShouldTraceStatement())
                    {
                        continue;
                    }

                    dataValue = _expressionEvaluationCache.EvaluateNow(GetExpressionToEvaluate(kvp.Key));
                }

                if (dataValue != null)
                {
                    values.Add(new ExpressionWithValue(kvp.Key, dataValue.MakeSnapshotCopy("Snapshot of Value")));
                }
            }

            return values;
        }

        private static string GetExpressionToEvaluate(ExpressionSyntax expressionSyntax)
        {
            // VS2013 cannot handle this requests yet
            return expressionSyntax.AugmentToString() + (VisualStudioServices.PreVS14 ? "" : ",nse");
        }

        private bool IsUnneccesaryTargetOfMemberAccessExpression(SyntaxNode node)
        {
            var memberAccessExpressionSyntax = node.Parent as MemberAccessExpressionSyntax;
            return memberAccessExpressionSyntax != null && node == memberAccessExpressionSyntax.Expression && memberAccessExpressionSyntax.Name.ToString() != "Length";
        }

        public static Tuple<SyntaxNode, SemanticModel> RewriteTreeIfNeccessary(SyntaxNode nodeToRewrite, SemanticModel semanticModel, IPreFevvRewriter preFevvRewriter)
        {
            if (VisualStudioServices.PreVS15)
            {
                return Tuple.Create(nodeToRewrite, semanticModel);
            }

            if (!preFevvRewriter.RewriteIsNeeded(nodeToRewrite)) { return Tuple.Create(nodeToRewrite, semanticModel); }

            var rewrittenNode = preFevvRewriter.Visit(nodeToRewrite);

            var workingCompilation = semanticModel.Compilation;
            var workingTree = nodeToRewrite.SyntaxTree.ReplaceNode(nodeToRewrite, ref rewrittenNode);
            workingTree = workingTree.UpdateCompilation(semanticModel.SyntaxTree, ref workingCompilation);

            return Tuple.Create(rewrittenNode, workingCompilation.GetSemanticModel(workingTree));
        }

        public virtual void OnEnterDesignMode(dbgEventReason reason)
        {
            _parseData = null;
        }

        public virtual void OnBreakStateChanged(DebuggerBreakStateData newState)
        {
            var newParseData = _debugController.GetUpdatedParseData();
            _repository.UpdateOnStep(newState.StackPointer, newState.MostNestedStackPointer, _parseData?.DebuggerPostion, newParseData?.DebuggerPostion);

            _parseData = newParseData;
        }

        public virtual void OnEnterRunMode(dbgEventReason reason)
        {
            if (reason != dbgEventReason.dbgEventReasonStep)
            {
                _repository.RemoveAllViewModels();
            }
        }

        public virtual void OnBufferChanged(string filePath)
        {
            _repository.RemoveAllViewModels();
        }

        public void OnBufferChangedDelayed()
        {
            // Not in use for the Simplify controller
        }

        private void UpdateVariablesUsedInNextStatement()
        {
            DebuggerBreakParseData breakParseData = _debugController.GetUpdatedParseData();
            _expressionEvaluations.Clear();

            if (breakParseData == null || breakParseData.NextStatementToExecute == null)
            {
                return;
            }

            var variablesUsedInNextStatement = _simplifyStatementFinder
                .GetVariablesUsedInStatement(breakParseData.NextStatementToExecute, breakParseData.SemanticModel, new SideEffectAnalysisOptions())
                .ToList();
            _expressionEvaluations = variablesUsedInNextStatement.ToDictionary(n => n, n => _expressionEvaluationCache.EvaluateOnIdle(GetExpressionToEvaluate(n)));
        }

        private string EvaluateNodeString(ExpressionSyntax syntax)
        {
            var memberBindingExpressionSyntax = syntax as MemberBindingExpressionSyntax;
            if (memberBindingExpressionSyntax != null)
            {
                return ExpressionUnderCaretObtainHelper.GetExpressionText(syntax.SyntaxTree, 0, memberBindingExpressionSyntax);
            }

            var elementBindingExpressionSyntax = syntax as ElementBindingExpressionSyntax;
            if (elementBindingExpressionSyntax != null)
            {
                return ExpressionUnderCaretObtainHelper.GetExpressionText(syntax.SyntaxTree, 0, elementBindingExpressionSyntax);
            }
            return syntax.ToString();
        }

        private void OnExpressionValuesInvalidated(object sender, EventArgs e)
        {
            UpdateVariablesUsedInNextStatement();
        }
    }
}
