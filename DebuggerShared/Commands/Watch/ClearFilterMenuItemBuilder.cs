/*
 * Provides the watch-tree context-menu entry for ClearFilterWatchCommand. MEF shares one instance
 * and injects the command, and this class supplies only the icon key and the header text.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Factory;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ClearFilterMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public ClearFilterMenuItemBuilder(ClearFilterWatchCommand command) : base(command) { }

        protected override string GetIcon(WatchContextData context)
        {
            return "WatchMenu_RemoveFilter";
        }

        protected override RichText GetHeader(WatchContextData context)
        {
            return MakeHeader("Clear Filter");
        }
    }
}
