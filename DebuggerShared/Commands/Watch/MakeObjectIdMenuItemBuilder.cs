/*
 * Supplies the icon key and the Make Object ID header for the watch-tree menu entry;
 * MakeObjectIdWatchCommand, given to the base builder, decides when it is enabled and creates the
 * ID.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Factory;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class MakeObjectIdMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public MakeObjectIdMenuItemBuilder(MakeObjectIdWatchCommand command) : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            return "WatchMenu_MakeObjectID";
        }

        protected override RichText GetHeader(WatchContextData context)
        {
            return MakeHeader("Make Object ID");
        }
    }
}
