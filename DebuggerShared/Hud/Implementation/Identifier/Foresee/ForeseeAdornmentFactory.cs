/*
 * Supplies the interline adornment for a foreach statement during debugging. It creates an
 * IdentifierAnnotationView and pairs it with a ForeseeAnnotationViewModel built from the
 * MEF-imported services and the statement's syntax. The base factory calls the overrides below to
 * decide placement, create the view and view model, and read the expansion limit. The imported
 * services are held only to be handed to each new view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Foresee;
using ProfilingServerShared;

namespace DebuggerShared.Hud.Implementation.Identifier.Foresee
{
    [Export]
    internal class ForeseeAdornmentFactory : InterlineAnnotationAdornmentFactory
    {
        private readonly ForeseeManager _foreseeManager;
        private readonly ExpressionValuesObtainerFactory _expressionValuesObtainerFactory;
        private readonly IEnumerable<IStarsChangedObserver> _starsChangedObservers;
        private readonly SideEffectAnalyzer _sideEffectAnalyzer;

        [ImportingConstructor]
        public ForeseeAdornmentFactory([ImportMany] IEnumerable<IStarsChangedObserver> starsChangedObservers, ForeseeManager foreseeManager,
                              ExpressionValuesObtainerFactory expressionValuesObtainerFactory, SideEffectAnalyzer sideEffectAnalyzer)
        {
            // Any exception while storing the imports is logged without showing the error UI, so
            // this constructor does not throw.
            try
            {
                _starsChangedObservers = starsChangedObservers;
                _sideEffectAnalyzer = sideEffectAnalyzer;
                _expressionValuesObtainerFactory = expressionValuesObtainerFactory;
                _foreseeManager = foreseeManager;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override FrameworkElement CreateView()
        {
            return new IdentifierAnnotationView();
        }

        /// <summary>
        /// Placement comes from the user setting alone and the target is not consulted, so every
        /// foreach annotation follows the same choice.
        /// </summary>
        protected override bool ShouldBeAboveLine(VisualizationTarget visualizationTarget)
        {
            return ElviRioSettings.Default.SimplifyBoxesShouldBeAboveLine;
        }

        protected override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {
            // The target is assumed to be a foreach statement, and the loop variable's name
            // (Identifier.Text) is passed as the annotation's identifier.
            var foreachStatementSyntax = visualizationTarget.SyntaxNodeOrToken.AsNode<ForEachStatementSyntax>();
            return new ForeseeAnnotationViewModel(_starsChangedObservers, _foreseeManager, _expressionValuesObtainerFactory, _sideEffectAnalyzer , foreachStatementSyntax,
                foreachStatementSyntax.Identifier.Text);
        }
        /// <summary>
        /// Returns 0 as the base factory's expansion limit for this annotation.
        /// </summary>
        protected override int MaxExpand
        {
            get
            {
                return 0;
            }
        }
    }
}
