/*
 * Supplies the icon key and header text for the menu entry that views tracepoint messages; whether
 * the entry is enabled and what it does come from the ShowTracepointMessagesCommand given to the
 * base builder.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Factory;

namespace DebuggerShared.Commands.QuickActions.Tracepoint
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ShowTracepointMessagesMenuItemBuilder : OzCommandMenuItemBuilder<TracepointContext>
    {
        [ImportingConstructor]
        public ShowTracepointMessagesMenuItemBuilder(ShowTracepointMessagesCommand command) : base(command)
        {
        }

        protected override string GetIcon(TracepointContext context)
        {
            return "QuickActions_ViewTracepoints";
        }

        protected override RichText GetHeader(TracepointContext context)
        {
            // MakeHeader turns the plain text into the RichText header.
            return MakeHeader("_View messages");
        }
    }
}
