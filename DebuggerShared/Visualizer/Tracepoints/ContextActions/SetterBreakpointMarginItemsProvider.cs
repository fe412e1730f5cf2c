/*
 * Shared MEF margin item provider that picks breakpoints by kind rather than by data type. It
 * accepts only those whose additional data reports the setter kind and wraps each one in a
 * BreakpointContext.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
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
        [ImportingConstructor]
        public SetterBreakpointMarginItemsProvider(BreakpointsManager manager, [ImportMany] IEnumerable<IMenuItemBuilder<BreakpointContext>> menuItemBuilders)
            : base(manager, menuItemBuilders)
        {
        }

        protected override BreakpointContext CreateBreakpointContext(BreakpointInfo value)
        {
            return new BreakpointContext(value);
        }

        protected override bool FilterBreakpoint(BreakpointInfo breakpoint)
        {
            return breakpoint.AdditionalData.BreakpointKind.Equals(BreakpointInfoKind.Setter);
        }

        internal override string GetContextActionIconUri(BreakpointInfo value)
        {
            // Same mapping as the conditional provider: the setter kind yields the plain
            // breakpoint icon, and any other kind yields the add-condition icon.
            return value.AdditionalData.BreakpointKind.Equals(BreakpointInfoKind.Setter) ? "QuickActions_Breakpoint" : "QuickActionsAddBreakpointCondition";
        }
    }
}
