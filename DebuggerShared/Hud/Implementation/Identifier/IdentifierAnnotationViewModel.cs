/*
 * Annotates a single identifier with its runtime value. The constructor seeds ExpressionWithValue
 * with the identifier and a null value, then creates a values obtainer for that one identifier and
 * subscribes to its results; each result replaces ExpressionWithValue through OnEvaluated. Dispose
 * undoes the subscription and disposes the obtainer, so the object must be disposed to stop
 * receiving values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Visualizer.StatementsVisualization.Model;

namespace DebuggerShared.Hud.Implementation.Identifier
{
    public class IdentifierAnnotationViewModel : ExpressionViewModel, IDisposable, IInterlineViewModel
    {
        private readonly string _identifier;
        private readonly ExpressionValuesObtainer _expressionValuesObtainer;

        public IdentifierAnnotationViewModel(string fileName, IEnumerable<IStarsChangedObserver> starsChangedObservers, ExpressionValuesObtainerFactory expressionValuesObtainerFactory, string identifier) : base(starsChangedObservers, true)
        {
            _identifier = identifier;
            ExpressionWithValue = ExpressionWithValue.Create(identifier, null);
            // ShouldEvaluateFromInnerMostStackFrame is virtual and called here, so an override
            // runs before any derived constructor body and must not rely on derived fields.
            _expressionValuesObtainer = expressionValuesObtainerFactory.Create(fileName, identifier.Yield(), ShouldEvaluateFromInnerMostStackFrame(), null);
            _expressionValuesObtainer.ExpressionValuesObtained += OnExpressionValuesObtained;
        }

        public override ExpressionViewModelType ViewModelType => ExpressionViewModelType.IdentifierAnnotation;
        public override bool ShouldShowWand => false;

        public override void Dispose()
        {
            base.Dispose();
            _expressionValuesObtainer.ExpressionValuesObtained -= OnExpressionValuesObtained;
            _expressionValuesObtainer.Dispose();
        }

        private void OnStarsChanged(object sender, StarsChangedEventArgs starsChangedEventArgs)
        {
            UpdateValuePresentor();
        }

        protected virtual bool ShouldEvaluateFromInnerMostStackFrame()
        {
            return false;
        }

        protected override SolvaVexContext GetContext()
        {
            return SolvaVexContext.ParameterAnnotation;
        }

        /// <summary>
        /// Display text is always the identifier passed in, whatever value the expression carries.
        /// </summary>
        protected override string GetDisplayText(ExpressionWithValue ev)
        {
            return _identifier;
        }

        protected override string GetExpressionText(ExpressionWithValue ev)
        {
            // Only a ParameterSyntax expression yields text, namely its identifier name; any other
            // or null expression gives an empty string.
            var source = ev.Expression as ParameterSyntax;
            if (source != null)
            {
                return source.Identifier.Text;
            }
            return string.Empty;
        }

        private void OnExpressionValuesObtained(object sender, ExpressionValuesObtainedArgs e)
        {
            OnEvaluated(e);
        }

        protected virtual void OnEvaluated(ExpressionValuesObtainedArgs e)
        {
            // Single throws unless exactly one value arrives, which holds as long as the obtainer
            // is asked for just the one identifier.
            ExpressionWithValue = e.ExpressionWithValues.Single();
        }

        public bool IsVisible => true;
    }
}
