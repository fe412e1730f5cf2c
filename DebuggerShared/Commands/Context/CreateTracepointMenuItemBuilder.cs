/*
 * Builds the context-menu item for the value tracepoint command. The base OzCommandMenuItemBuilder
 * takes the command from MEF, and this class supplies the icon key and the fixed header "Create
 * Tracepoint with value", the same for every context.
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
    public class CreateTracepointMenuItemBuilder :
        OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public CreateTracepointMenuItemBuilder(CreateTracepointContextCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return "WatchMenu_AddToTracepoint";
        }

        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            return MenuItemBuilder.MakeHeader("Create Tracepoint with value");
        }
    }
}
