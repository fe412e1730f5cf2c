/*
 * Builds the tracepoint menu for an expression as two items, delete then edit. Each item comes
 * from a builder that MEF sets on a public property after construction, so the menu can only be
 * requested after composition.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Context;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Menus
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class TracepointsMenuFactory : MenuFactory<ExpressionTextAndValue>
    {
        [Import]
        public DeleteSetterTracepointMenuItemBuilder DeleteSetterTracepointMenuItemBuilder { get; set; }

        [Import]
        public EnableSetterTracepointMenuItemBuilder EnableSetterTracepointMenuItemBuilder { get; set; }

        [Import]
        public DisableSetterTracepointMenuItemBuilder DisableSetterTracepointMenuItemBuilder { get; set; }

        [Import]
        public EditSetterTracepointMenuItemBuilder EditSetterTracepointMenuItemBuilder { get; set; }

        public IEnumerable<MenuItemViewModel> GetMenuItems(ExpressionTextAndValue context)
        {
            // This is an iterator, so nothing is built until enumeration. A property left unset
            // fails here rather than when GetMenuItems is called.
            yield return DeleteSetterTracepointMenuItemBuilder.Build(context);
            yield return EditSetterTracepointMenuItemBuilder.Build(context);
        }
    }
}
