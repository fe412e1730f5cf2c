/*
 * Builds the context-menu item for the setter breakpoint delete command. The base
 * OzCommandMenuItemBuilder takes the command from MEF, and this class supplies the
 * remove-breakpoint icon key and the header "Delete Breakpoint", fixed for every context.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class DeleteSetterBreakpointMenuItemBuilder :
        OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public DeleteSetterBreakpointMenuItemBuilder(DeleteSetterBreakpointContextCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return "QuickActions_RemoveBreakpoint";
        }

        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            return MenuItemBuilder.MakeHeader("Delete Breakpoint");
        }
    }
}
