/*
 * Builds the context-menu item for DeleteSetterTracepointContextCommand, which MEF passes to the
 * base OzCommandMenuItemBuilder. This class supplies the remove-tracepoint icon key and the header
 * text "Delete Breakpoint". Neither depends on the context value.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class DeleteSetterTracepointMenuItemBuilder :
        OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public DeleteSetterTracepointMenuItemBuilder(DeleteSetterTracepointContextCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return "QuickActions_RemoveTracepoint";
        }

        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            return MenuItemBuilder.MakeHeader("Delete Breakpoint");
        }
    }
}
