/*
 * Supplies the icon key and header for the edit-tracepoint menu entry, leaving enablement and
 * execution to the EditTracepointCommand passed to the base builder.
 */
using System.Windows;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.Factory;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.ContextActions;

namespace DebuggerShared.Commands.QuickActions.Tracepoint
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class EditTracepointMenuItemBuilder : OzCommandMenuItemBuilder<TracepointContext>
    {
        [ImportingConstructor]
        public EditTracepointMenuItemBuilder(EditTracepointCommand command) : base(command)
        {
        }

        protected override string GetIcon( TracepointContext context)
        {
            return "WatchMenu_AddToTracepoint";
        }

        protected override RichText GetHeader(TracepointContext context)
        {
            // The header is built explicitly as a single-fragment RichText, rather than through
            // MakeHeader or a string conversion as the sibling builders do.
            return new RichText(new RichTextFragment("_Edit Tracepoint"));
        }
    }
}
