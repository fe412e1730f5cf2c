/*
 * Supplies the post-execution variant of the complete-expression factory, exported to MEF as one
 * shared instance. Its view models report no predictive data. Expansion goes through a command
 * that also receives the conflicting-debugger-options manager, so that command can take the
 * manager's state into account when the user expands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Hud.Implementation.Precognition.Commands;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Hud.Implementation.Simplify.Colorizer;
using DebuggerShared.Hud.Implementation.Simplify.Interline;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.StatementsVisualization
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PostCompleteExpressionFactory : CompleteExpressionFactory
    {
        private readonly ConflictingDebuggerOptionsManager _compatabilityModeManager;

        /// <summary>
        /// Only compatabilityModeManager is kept here; repository and the remaining services go to
        /// the base constructor, which throws when any of its required ones is null. [ImportMany]
        /// lets MEF supply every exported IStarsChangedObserver, possibly none.
        /// </summary>
        [ImportingConstructor]
        public PostCompleteExpressionFactory(
            ConflictingDebuggerOptionsManager compatabilityModeManager,
            BoldTextVisualization bold, 
            CompleteExpressionViewModelRepository activeTracker, 
            SimplifyInterlineVisualization simplifyInterline,
            CompleteExpressionViewModelRepository repository, 
            [ImportMany] IEnumerable<IStarsChangedObserver> starsChangedObservers,
            EvaluateSideEffectOnceContextCommand evaluateSideEffectOnceCommand,
            UnmarkAsPureContextCommand unmarkAsPureCommand,
            EvaluateNowMenuFactory evaluateNowMenuFactory,
            ILanguageServiceFactory serviceFactory)
            : base(repository, starsChangedObservers, evaluateSideEffectOnceCommand, unmarkAsPureCommand, evaluateNowMenuFactory, serviceFactory)
        {
            try
            {                
                _compatabilityModeManager = compatabilityModeManager;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// False marks view models from this factory as showing values obtained after execution.
        /// </summary>
        protected override bool IsShowingPredictiveData
        {
            get { return false;}
        }

        /// <summary>
        /// Uses the manager stored by the constructor, so each Create call gets a new guarded
        /// command built on the same manager and repository.
        /// </summary>
        protected override ShowCompleteExpressionViewModelCommand CreateExpandCommand()
        {
            return new CompatabilityModeGuardedShowCompleteExpressionViewModelCommand(Repository, _compatabilityModeManager);
        }
    }
}
