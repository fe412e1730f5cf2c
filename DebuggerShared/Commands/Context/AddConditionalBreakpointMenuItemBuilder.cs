/*
 * Builds the context-menu item for the conditional breakpoint command. The base
 * OzCommandMenuItemBuilder takes the command from MEF, and this class supplies only an icon key
 * and the fixed header "Add conditional Breakpoint", both the same for every context.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class AddConditionalBreakpointMenuItemBuilder :
        OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public AddConditionalBreakpointMenuItemBuilder(AddConditionalBreakpointContextCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return "QuickActionsAddBreakpointCondition";
        }

        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            return MenuItemBuilder.MakeHeader("Add conditional Breakpoint");
        }
    }
}
