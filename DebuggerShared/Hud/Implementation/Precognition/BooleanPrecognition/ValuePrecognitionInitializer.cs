/*
 * Keeps predicted-value view models in the shared repository in step with the debugger. The
 * constructor subscribes to the analyzer's analysis event and to break-state changes, and Start
 * does nothing, so these handlers are the only entry points. A successful analysis either
 * refreshes the active predictive view model or, when none is shown, adds a new Simplify view
 * model at the current stack pointer. Each break-state change removes predictive view models,
 * except those for switch statements.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.StatementsVisualization;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Suspendables;

namespace DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition
{

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ValuePrecognitionInitializer : IStartable
    {
        private readonly CompleteExpressionFactory _factory;
        private readonly CompleteExpressionViewModelRepository _repository;
        private readonly DebugController _debugController;

        [ImportingConstructor]
        public ValuePrecognitionInitializer(ValuePrecognitionAnalyzer precognitionAnalyzer
            , PreCompleteExpressionFactory completeExpressionFactory, CompleteExpressionViewModelRepository repository,
            DebugController debugController)
        {
            try
            {
                _factory = completeExpressionFactory;
                _repository = repository;
                _debugController = debugController;
                // The inner try logs subscription failures under the exception's own message. The
                // outer try logs anything else in the constructor under a generic MEF message.
                // Either way construction completes.
                try
                {
                    precognitionAnalyzer.ExpressionEvaluationAnalyzed += OnExpressionAnalyzed;
                    _debugController.BreakStateChanged += OnBreakStateChanged;
                }
                catch (Exception e)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
                }
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        private void OnBreakStateChanged(object sender, DebuggerBreakStateData e)
        {
            // ToList copies the visible view models first, so the loop does not enumerate the
            // repository while RemoveViewModel changes it.
            foreach (var viewModel in _repository.GetVisibleViewModels().ToList())
            {
                // Switch statements keep their predictive view model across break-state changes.
                // Every other predictive one is removed, and view models that are not showing
                // predictive data are left alone.
                if (viewModel.IsShowingPredictiveData && !(viewModel.ExpressionBeingVisualized is SwitchStatementSyntax))
                {
                    _repository.RemoveViewModel(viewModel, true);
                }
            }
        }

        private void OnExpressionAnalyzed(object sender, ExpressionAnalyzedEventArgs<ValuePrecognitionAnalysis> e)
        {
            UpdateStateBasedOnAnalysis(e.Succeeded, e.Analysis);
        }
		  
        private void UpdateStateBasedOnAnalysis(bool succeeded, ValuePrecognitionAnalysis analysis)
        {
            if (!succeeded)
            {
                return;
            }

            var repositoryViewModel = _repository.ActiveVisualizationViewModel;
            var shouldShowSimplify = SimplifyResultsObtainer.ShouldShowSimplify(analysis.Result.ExpressionBeingVisualized);
            // A view model is created only when the active one is absent or not predictive.
            // Otherwise the active predictive one receives the new result in place, so each
            // analysis adds at most one view model.
            if (repositoryViewModel == null || !repositoryViewModel.IsShowingPredictiveData)
            {
                // Adding needs BreakStateData for its stack pointer. With no break state, or when
                // Simplify should not be shown for the expression, the analysis is dropped.
                if (shouldShowSimplify && _debugController.BreakStateData != null)
                {

                    var viewModel = _factory.Create(null, analysis.Statement);
                    viewModel.InitializeData(analysis.Result, true);
                    _repository.AddViewModel(viewModel, _debugController.BreakStateData.StackPointer,
                        StatementDisplayType.Simplify);
                }
            }
            else
            {
                repositoryViewModel.UpdateData(analysis.Result);
            }
        }

        #region Implementation of IStartable

        public void Start()
        {
        }

        public bool CanWaitForIdle
        {
            get { return true; }
        }

        #endregion
    }
}
