/*
 * Shared MEF margin item provider that picks breakpoints by kind rather than by data type. It
 * accepts only those whose additional data reports the on-entry kind and wraps each one in a
 * BreakpointContext.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.QuickActions.Tracepoint;
using DebuggerShared.Services;
using DebuggerShared.UI;
using DebuggerShared.Visualizer.TracePoints.ContextActions;

namespace DebuggerShared.Visualizer.Tracepoints.ContextActions
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class SetterBreakpointMarginItemsProvider : BreakpointMarginItemsProviderBase<BreakpointInfo, BreakpointContext>
    {
        protected override BreakpointContext CreateBreakpointContext(BreakpointInfo value)
        {
            return new BreakpointContext(value);
        }

        protected override bool FilterBreakpoint(BreakpointInfo breakpoint)
        {
            return breakpoint.AdditionalData.BreakpointKind.Equals(BreakpointInfoKind.OnEntry);
        }

        internal override string GetContextActionIconUri(BreakpointInfo value)
        {
            // Same mapping as the conditional provider: the on-entry kind yields the plain
            // breakpoint icon, and any other kind yields the add-condition icon.
            return value.AdditionalData.BreakpointKind.Equals(BreakpointInfoKind.OnEntry) ? "QuickActions_Breakpoint" : "QuickActionsAddBreakpointCondition";
        }
    }
}
