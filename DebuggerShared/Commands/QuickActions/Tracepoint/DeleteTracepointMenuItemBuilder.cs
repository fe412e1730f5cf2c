/*
 * Builds the context-menu entry for DeleteTracepointCommand, supplying a fixed icon key and header
 * text; whether the item is enabled and what it does come from the command handed to the base
 * builder.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Factory;

namespace DebuggerShared.Commands.QuickActions.Tracepoint
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class DeleteTracepointMenuItemBuilder : OzCommandMenuItemBuilder<TracepointContext>
    {
        [ImportingConstructor]
        public DeleteTracepointMenuItemBuilder(DeleteTracepointCommand command) : base(command)
        {
        }

        protected override string GetIcon(TracepointContext context)
        {
            return "QuickActions_RemoveTracepoint";
        }

        protected override RichText GetHeader(TracepointContext context)
        {
            // The plain string becomes the header through an implicit conversion to RichText.
            return "_Delete Tracepoint";
            
        }
    }
}
