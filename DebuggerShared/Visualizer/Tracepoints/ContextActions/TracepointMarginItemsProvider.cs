/*
 * Shared MEF margin item provider for tracepoints. It keeps the base class's filtering, wraps each
 * tracepoint in a TracepointContext and gives every one the same tracepoint icon.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Commands.QuickActions.Tracepoint;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.TracePoints.ContextActions;

namespace DebuggerShared.Visualizer.Tracepoints.ContextActions
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class TracepointMarginItemsProvider : BreakpointMarginItemsProviderBase<TracepointInfo, TracepointContext>
    {
        [ImportingConstructor]
        public TracepointMarginItemsProvider(TracepointsManager manager, [ImportMany] IEnumerable<IMenuItemBuilder<TracepointContext>> menuItemBuilders)
            : base(manager, menuItemBuilders)
        {
        }

        protected override TracepointContext CreateBreakpointContext(TracepointInfo value)
        {
            return new TracepointContext(value);
        }

        internal override string GetContextActionIconUri(TracepointInfo value)
        {
            return "QuickActions_Tracepoint";
        }
    }
}
