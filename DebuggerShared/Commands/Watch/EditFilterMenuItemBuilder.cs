/*
 * Supplies the icon key and the Edit filter header for the watch-tree menu entry backed by
 * EditFilterWatchCommand, which decides when the entry is enabled and opens the filter window.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Factory;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class EditFilterMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public EditFilterMenuItemBuilder(EditFilterWatchCommand command) : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            return "WatchMenu_AddFilter";
        }

        protected override RichText GetHeader(WatchContextData context)
        {
            return MakeHeader("Edit filter");
        }
    }
}
