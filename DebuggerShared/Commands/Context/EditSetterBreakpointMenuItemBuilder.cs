/*
 * Adds an "Edit Breakpoint" context menu entry, with the breakpoint quick-action icon, that runs
 * EditSetterBreakpointContextCommand. Unlike the enable and disable builders, it sets its priority
 * to ContextMenuLevel1. As a MEF shared part, one instance is created per container.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Context {
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public class EditSetterBreakpointMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
	{
		[ImportingConstructor]
		public EditSetterBreakpointMenuItemBuilder(EditSetterBreakpointContextCommand command) : base(command) {
		}

		protected override string GetIcon(ExpressionTextAndValue context)
		{
			return "QuickActions_Breakpoint";
		}

		protected override MenuItemPriority GetPriority(ExpressionTextAndValue context)
		{
			return MenuItemPriority.ContextMenuLevel1;
		}

		protected override RichText GetHeader(ExpressionTextAndValue context)
		{
			return MenuItemBuilder.MakeHeader("Edit Breakpoint");
		}
	}
}
