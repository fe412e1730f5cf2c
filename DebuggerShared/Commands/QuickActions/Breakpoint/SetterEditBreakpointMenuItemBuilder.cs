/*
 * Menu item for editing a setter breakpoint. It runs SetterCommand to open the setter editor and
 * keeps the base icon, changing only the header.
 */
namespace DebuggerShared.Commands.QuickActions.Breakpoint
{
    using DebuggerShared.Commands.Context;
    using DebuggerShared.UI.AddSetterBreakpoints;
    using DebuggerShared.Visualizer.ContextActions;
    using DebuggerShared.Visualizer.TracePoints;
    using System.ComponentModel.Composition;

    [Export]
    public class SetterEditBreakpointMenuItemBuilder : EditBreakpointMenuItemBuilder<SetterBreakpointWindowController, SetterBreakpointEditorViewModel>
    {
        [ImportingConstructor]
        public SetterEditBreakpointMenuItemBuilder(SetterCommand command) : base(command)
        {
        }

        /// <summary>
        /// Ignores the context, so every setter breakpoint gets the same label.
        /// </summary>
        protected override RichText GetHeader(Tracepoint.BreakpointContext context)
        {
            return new RichText(new RichTextFragment("_Edit Setter Breakpoint"));
        }
    }
}
