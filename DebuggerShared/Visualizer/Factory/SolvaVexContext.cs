/*
 * Names the UI spot an action came from and is passed with telemetry actions. UnknownContext is
 * last, so adding members before it shifts its numeric value.
 */
namespace DebuggerShared.Visualizer.Factory
{
    public enum SolvaVexContext
    {
        Simplify,
        DataTip,
        Quickwatch,
        Foresee,
        ShowAllInstances,
        PinnedDataTip,
        ExceptionTrail,
        QuickAction,
        BreakpointAction,
        TracepointAction,
        DeclarationAction,
        ParameterAnnotation,
        Exception,
        SimplifyDataTip,
        HudDataTip,
        Menu,
        SetterBreakpoint,
        PrecognitiveSimplify,
        FluentAnalysis,
        Compare,
        UnknownContext,
        ExceptionMessage,
        TemporaryToggle,
        QuickInfoTip,
        QuickExpand,
        Maximized,
        CollectionProxy
    }
}
