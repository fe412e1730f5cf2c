/*
 * Supplies the watch-tree context-menu entry for AddCustomExpressionWatchCommand. MEF creates one
 * shared instance and injects that command, and the base builder pairs it with the icon key and
 * header text returned here.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Factory;

namespace DebuggerShared.Commands.Watch
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AddCustomExpressionMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public AddCustomExpressionMenuItemBuilder(AddCustomExpressionWatchCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            return "WatchMenu_AddCustomExpression";
        }

        protected override RichText GetHeader(WatchContextData context)
        {
            return MakeHeader("Add custom expression");
        }
    }
}
