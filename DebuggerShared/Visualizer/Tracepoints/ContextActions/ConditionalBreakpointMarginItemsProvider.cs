/*
 * Margin item provider exported as a single shared MEF part. It handles only breakpoints whose
 * additional data is conditional-breakpoint data and wraps each one in a BreakpointContext.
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
    public class ConditionalBreakpointMarginItemsProvider: BreakpointMarginItemsProviderBase<BreakpointInfo, BreakpointContext>
    {
        [ImportingConstructor]
        public ConditionalBreakpointMarginItemsProvider(BreakpointsManager manager, [ImportMany] IEnumerable<IMenuItemBuilder<BreakpointContext>> menuItemBuilders)
            : base(manager, menuItemBuilders)
        {
        }

        protected override bool FilterBreakpoint(BreakpointInfo breakpoint)
        {
            return breakpoint.AdditionalData is ConditionalBreakpointAdditionalData;
        }

        protected override BreakpointContext CreateBreakpointContext(BreakpointInfo value)
        {
            return new BreakpointContext(value);
        }

        internal override string GetContextActionIconUri(BreakpointInfo value)
        {
            // Setter breakpoints get the plain breakpoint icon, and every other kind gets the
            // add-condition icon.
            return value.AdditionalData.BreakpointKind.Equals(BreakpointInfoKind.Setter) ? "QuickActions_Breakpoint" : "QuickActionsAddBreakpointCondition";
        }
    }
}
