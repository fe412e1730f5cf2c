/*
 * Kinds of expression view models in statement visualization, with IdentifierAnnotation as 0.
 */
namespace DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel
{
    public enum ExpressionViewModelType
    {
        IdentifierAnnotation,
        SimplifyExpression,
        ForeseeAnnotation,
        SetterBreakpoint,
        SideEffect
    }
}
