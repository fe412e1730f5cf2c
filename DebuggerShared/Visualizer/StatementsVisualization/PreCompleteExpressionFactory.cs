/*
 * Supplies the predictive variant of the complete-expression factory, exported to MEF as one
 * shared instance. Its view models report IsShowingPredictiveData as true. They expand through a
 * plain ShowCompleteExpressionViewModelCommand bound to the shared repository, with no
 * conflicting-options guard.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Hud.Implementation.Precognition.Commands;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Hud.Implementation.Simplify.Colorizer;
using DebuggerShared.Hud.Implementation.Simplify.Interline;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.StatementsVisualization
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PreCompleteExpressionFactory : CompleteExpressionFactory
    {
        /// <summary>
        /// Holds no state of its own: the repository, every MEF-exported IStarsChangedObserver and
        /// the other services pass straight to the base constructor, which rejects null required
        /// ones.
        /// </summary>
        [ImportingConstructor]
        public PreCompleteExpressionFactory(
            BoldTextVisualization bold, 
            CompleteExpressionViewModelRepository activeTracker, 
            SimplifyInterlineVisualization interline,
            CompleteExpressionViewModelRepository repository, 
            [ImportMany] IEnumerable<IStarsChangedObserver> starsChangedObservers,
            EvaluateSideEffectOnceContextCommand evaluateSideEffectOnceCommand,
            UnmarkAsPureContextCommand unmarkAsPureCommand,
            EvaluateNowMenuFactory evaluateNowMenuFactory,
            ILanguageServiceFactory serviceFactory
            )
            : base(repository, starsChangedObservers, evaluateSideEffectOnceCommand, unmarkAsPureCommand, evaluateNowMenuFactory, serviceFactory) { }

        protected override bool IsShowingPredictiveData
        {
            get { return true; }
        }

        /// <summary>
        /// A new unguarded command is created on each Create call.
        /// </summary>
        protected override ShowCompleteExpressionViewModelCommand CreateExpandCommand()
        {
            return new ShowCompleteExpressionViewModelCommand(Repository);
        }
    }
}
