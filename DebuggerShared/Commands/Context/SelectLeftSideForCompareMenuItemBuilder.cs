/*
 * Adds a "Select left side for compare" context menu entry, with its watch-menu icon, that runs
 * SelectForComparisonCommand. The command is injected through the importing constructor and passed
 * to the base builder. As a MEF shared part, one instance is created per container.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Context {
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public class SelectLeftSideForCompareMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
	{
		[ImportingConstructor]
		public SelectLeftSideForCompareMenuItemBuilder(SelectForComparisonCommand command) : base(command) {
		}

		protected override string GetIcon(ExpressionTextAndValue context)
		{
			return "WatchMenu_SelectLeftSideForCompare";
		}

		protected override RichText GetHeader(ExpressionTextAndValue context)
		{
			return MenuItemBuilder.MakeHeader("Select left side for compare");
		}
	}
}
