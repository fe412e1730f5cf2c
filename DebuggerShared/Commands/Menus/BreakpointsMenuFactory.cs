/*
 * Builds the breakpoint menu for an expression as two items, delete then edit. Each item comes
 * from a builder that MEF sets on a public property after construction, so the menu can only be
 * requested once composition is complete.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Context;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Menus
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class BreakpointsMenuFactory : MenuFactory<ExpressionTextAndValue>
    {
        [Import]
        public DeleteSetterBreakpointMenuItemBuilder DeleteSetterBreakpointMenuItemBuilder { get; set; }

        [Import]
        public EnableSetterBreakpointMenuItemBuilder EnableSetterBreakpointMenuItemBuilder { get; set; }

        [Import]
        public DisableSetterBreakpointMenuItemBuilder DisableSetterBreakpointMenuItemBuilder { get; set; }

        [Import]
        public EditSetterBreakpointMenuItemBuilder EditSetterBreakpointMenuItemBuilder { get; set; }

        public IEnumerable<MenuItemViewModel> GetMenuItems(ExpressionTextAndValue context)
        {
            // This is an iterator, so no builder runs until the caller enumerates. A property left
            // unset fails here rather than when GetMenuItems is called.
            yield return DeleteSetterBreakpointMenuItemBuilder.Build(context);
            yield return EditSetterBreakpointMenuItemBuilder.Build(context);
        }
    }
}
