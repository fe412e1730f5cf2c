/*
 * Builds the Delete Object ID context-menu entry for the watch tree, giving a fixed icon key and
 * header, while DeleteObjectIdWatchCommand, passed to the base builder, decides enablement and
 * does the work.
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
    public class DeleteObjectIdMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public DeleteObjectIdMenuItemBuilder(DeleteObjectIdWatchCommand command) : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            return "WatchMenu_DeleteObjectID";
        }

        protected override RichText GetHeader(WatchContextData context)
        {
            return MakeHeader("Delete Object ID");
        }
    }
}
