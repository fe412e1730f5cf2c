/*
 * Builds the Hexadecimal display menu entry as a checkable item with no icon key. Its checked
 * state mirrors the debugger's current hex display mode as read through
 * HexadecimalDisplayWatchCommand, and choosing it runs that command, which flips the mode.
 */
using System.Windows;
using DebuggerShared.Commands.Compare;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Visualizer.ContextActions;
using ProfilingServerShared;
using Microsoft.VisualStudio.Shell;
using SafeDebuggerShared.Visualizer.Controller;
using Task = System.Threading.Tasks.Task;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.Factory;
using System.ComponentModel.Composition;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class HexadecimalDisplayMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public HexadecimalDisplayMenuItemBuilder(HexadecimalDisplayWatchCommand command) : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            return null;
        }

        protected override RichText GetHeader(WatchContextData context)
        {
            return MakeHeader("Hexadecimal display");
        }

        protected override bool GetIsChecked(WatchContextData context)
        {
            // The mode is read live from the debugger each time, so the check mark follows changes
            // made to that setting outside this menu as well.
            return ((HexadecimalDisplayWatchCommand) Command).HexDisplayMode;
        }
    }
}
