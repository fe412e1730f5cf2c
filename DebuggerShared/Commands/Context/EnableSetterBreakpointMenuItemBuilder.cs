/*
 * Adds an "Enable Breakpoint" context menu entry, with the breakpoint quick-action icon, that runs
 * EnableSetterBreakpointContextCommand. The command is injected through the importing constructor
 * and passed to the base builder. As a MEF shared part, one instance is created per container.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Context {
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public class EnableSetterBreakpointMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
	{
		[ImportingConstructor]
		public EnableSetterBreakpointMenuItemBuilder(EnableSetterBreakpointContextCommand command) : base(command) {
		}

		protected override string GetIcon(ExpressionTextAndValue context)
		{
			return "QuickActions_Breakpoint";
		}

		protected override RichText GetHeader(ExpressionTextAndValue context)
		{
			return MenuItemBuilder.MakeHeader("Enable Breakpoint");
		}
	}
}
