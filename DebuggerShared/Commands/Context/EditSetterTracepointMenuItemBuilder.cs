/*
 * Adds an "Edit Tracepoint" context menu entry, with the tracepoint quick-action icon, that runs
 * EditSetterTracepointContextCommand. Like the edit-breakpoint builder, it sets its priority to
 * ContextMenuLevel1. As a MEF shared part, one instance is created per container.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Context {
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public class EditSetterTracepointMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
	{
		[ImportingConstructor]
		public EditSetterTracepointMenuItemBuilder(EditSetterTracepointContextCommand command) : base(command) {
		}

		protected override string GetIcon(ExpressionTextAndValue context)
		{
			return "QuickActions_Tracepoint";
		}

		protected override RichText GetHeader(ExpressionTextAndValue context)
		{
			return MenuItemBuilder.MakeHeader("Edit Tracepoint");
		}

		protected override MenuItemPriority GetPriority(ExpressionTextAndValue context)
		{
			return MenuItemPriority.ContextMenuLevel1;
		}
	}
}
