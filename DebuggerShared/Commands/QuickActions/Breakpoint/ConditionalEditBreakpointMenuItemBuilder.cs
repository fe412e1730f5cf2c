/*
 * Menu item for editing a conditional breakpoint. It runs ConditionalCommand and keeps the base
 * icon, changing only the header.
 */
using DebuggerShared.UI.AddSetterBreakpoints;
using System.ComponentModel.Composition;

namespace DebuggerShared.Commands.QuickActions.Breakpoint
{
    using DebuggerShared.Visualizer.ContextActions;

    [Export]
    public class ConditionalEditBreakpointMenuItemBuilder : EditBreakpointMenuItemBuilder<ConditionalBreakpointEditorWindowController, ConditionalBreakpointEditorViewModel>
    {
        [ImportingConstructor]
        public ConditionalEditBreakpointMenuItemBuilder(ConditionalCommand command) : base(command)
        {
        }

        /// <summary>
        /// Ignores the context, so every conditional breakpoint gets the same label.
        /// </summary>
        protected override RichText GetHeader(Tracepoint.BreakpointContext context)
        {
            return new RichText(new RichTextFragment("_Edit Conditional Breakpoint"));
        }
    }
}
