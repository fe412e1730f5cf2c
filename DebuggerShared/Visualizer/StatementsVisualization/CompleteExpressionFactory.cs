/*
 * Builds CompleteExpressionViewModel instances for a statement being visualized, leaving each
 * subclass to choose the expand command and whether the view model shows predictive data. Create
 * makes fresh expand, unexpand and update commands on every call. All three are bound to the same
 * Repository, and they are passed with the injected services into the view model.
 */
using System;
using System.Collections.Generic;
using DebuggerShared.Hud.Implementation.Precognition.Commands;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.StatementsVisualization
{
    internal abstract class CompleteExpressionFactory
    {
        /// <summary>
        /// Shared with subclasses so that their expand commands work on the same repository as the
        /// unexpand and update commands built here.
        /// </summary>
        protected readonly CompleteExpressionViewModelRepository Repository;
        
        private readonly IEnumerable<IStarsChangedObserver> _starsChangedObservers;
        private readonly EvaluateSideEffectOnceContextCommand _evaluateSideEffectOnceCommand;
        private readonly UnmarkAsPureContextCommand _unmarkAsPureCommand;
        private readonly EvaluateNowMenuFactory _evaluateNowMenuFactory;
        private readonly ILanguageServiceFactory _languageService;

        /// <summary>
        /// Passed unchanged to every view model this factory creates; each subclass returns a
        /// constant.
        /// </summary>
        protected abstract bool IsShowingPredictiveData { get; }

        internal CompleteExpressionFactory(CompleteExpressionViewModelRepository repository, IEnumerable<IStarsChangedObserver> starsChangedObservers, 
            EvaluateSideEffectOnceContextCommand evaluateSideEffectOnceCommand, UnmarkAsPureContextCommand unmarkAsPureCommand,
            EvaluateNowMenuFactory evaluateNowMenuFactory,
            ILanguageServiceFactory languageService)
        {
            // The first five dependencies are required: a null one throws ArgumentNullException
            // naming the parameter before any field is assigned, while languageService is stored
            // as given.
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }
            if (starsChangedObservers == null)
            {
                throw new ArgumentNullException("starsChangedObservers");
            }
            if (evaluateSideEffectOnceCommand == null)
            {
                throw new ArgumentNullException("evaluateSideEffectOnceCommand");
            }
            if (unmarkAsPureCommand == null)
            {
                throw new ArgumentNullException("unmarkAsPureCommand");
            }
            if (evaluateNowMenuFactory == null)
            {
                throw new ArgumentNullException("evaluateNowMenuFactory");
            }

            Repository = repository;
            _starsChangedObservers = starsChangedObservers;
            _evaluateSideEffectOnceCommand = evaluateSideEffectOnceCommand;
            _unmarkAsPureCommand = unmarkAsPureCommand;
            _evaluateNowMenuFactory = evaluateNowMenuFactory;
            _languageService = languageService;
        }

        /// <summary>
        /// failureReason reaches the view model as is, and the LINQ factory passes null. The target
        /// statement is assigned through the object initializer, so it is set only after the view
        /// model constructor has run.
        /// </summary>
        public CompleteExpressionViewModel Create(string failureReason, SyntaxNode nextStatementToExecute)
        {
            ShowCompleteExpressionViewModelCommand expandCommand = CreateExpandCommand();
            UnexpandCompleteExpressionViewModelCommand unexpandCommand = CreateUnexpandCommand();

            var updateCommand = new UpdateSimplifyHudCommand(Repository);

            return new CompleteExpressionViewModel(failureReason, expandCommand, unexpandCommand, updateCommand, IsShowingPredictiveData, _starsChangedObservers, _evaluateSideEffectOnceCommand, _unmarkAsPureCommand, _evaluateNowMenuFactory, _languageService)
            {
                ExpressionBeingVisualized = nextStatementToExecute
            };
        }

        /// <summary>
        /// Called once per Create; the returned command decides how expansion behaves for this
        /// factory's kind of view model.
        /// </summary>
        protected abstract ShowCompleteExpressionViewModelCommand CreateExpandCommand();

        private UnexpandCompleteExpressionViewModelCommand CreateUnexpandCommand()
        {
            return new UnexpandCompleteExpressionViewModelCommand(Repository);
        }
    }
}
