/*
 * Builds the context-menu item for the setter tracepoint command. The base
 * OzCommandMenuItemBuilder receives that command from MEF, and this class supplies only the
 * tracepoint icon key and the header "Trace", which do not change with the context.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Breakpoint;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class AddSetterTracepointMenuItemBuilder :
        OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public AddSetterTracepointMenuItemBuilder(AddSetterTracepointContextCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return "QuickActions_Tracepoint";
        }

        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            return MenuItemBuilder.MakeHeader("Trace");
        }
    }
}
