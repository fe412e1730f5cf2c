/*
 * Builds the view and view model for the annotation box shown over a method parameter's name. MEF
 * supplies the stars-changed observers and the expression-values obtainer factory once; each view
 * model created here gets both, along with the target's file path and the parameter's identifier
 * text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Hud.Implementation.Identifier.Parameter
{
    /// <summary>
    /// Shows a parameter's value in an annotation box over the parameter's name.
    /// </summary>
    [Export]
    internal class ParameterAdornmentFactory : InterlineAnnotationAdornmentFactory
    {
        private readonly IEnumerable<IStarsChangedObserver> _starsChangedObservers;
        private readonly ExpressionValuesObtainerFactory _expressionValuesObtainerFactory;

        [ImportingConstructor]
        public ParameterAdornmentFactory([ImportMany] IEnumerable<IStarsChangedObserver> starsChangedObservers,
            ExpressionValuesObtainerFactory expressionValuesObtainerFactory)
        {
            // An exception here is logged without the error UI and swallowed, so the constructor
            // still completes; the fields then stay null.
            try
            {
                _starsChangedObservers = starsChangedObservers;
                _expressionValuesObtainerFactory = expressionValuesObtainerFactory;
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

        protected override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {
            // The target's node is read as a ParameterSyntax, so this factory expects parameter
            // targets; the view model gets the parameter's name text, such as "count" for "int
            // count = 0".
            return new IdentifierAnnotationViewModel(visualizationTarget.FilePath, _starsChangedObservers,
                _expressionValuesObtainerFactory, visualizationTarget.SyntaxNodeOrToken.AsNode<ParameterSyntax>().Identifier.Text);
        }
    }
}
