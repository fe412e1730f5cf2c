/*
 * Provides the value box shown for a setter breakpoint. It reuses the identifier annotation base
 * with null as its first constructor argument, and tags itself with the SetterBreakpoint type and
 * context.
 */
using System.Collections.Generic;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model
{
    public class SetterBreakpointValueViewModel : IdentifierAnnotationViewModel
    {
        public SetterBreakpointValueViewModel(ExpressionValuesObtainerFactory expressionValuesObtainerFactory, IEnumerable<IStarsChangedObserver> starsChangedObservers, string identifier) 
            : base(null, starsChangedObservers, expressionValuesObtainerFactory, identifier)
        {
        }

        public override ExpressionViewModelType ViewModelType => ExpressionViewModelType.SetterBreakpoint;

        /// <summary>
        /// Always evaluates from the innermost stack frame, so the value is read inside the
        /// setter's own frame.
        /// </summary>
        protected override bool ShouldEvaluateFromInnerMostStackFrame()
        {
            return true;
        }

        protected override SolvaVexContext GetContext()
        {
            return SolvaVexContext.SetterBreakpoint;
        }

    }
       
}
